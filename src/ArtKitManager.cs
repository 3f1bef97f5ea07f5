/*
 * Builds a pool of 20 track kits from the level's kit set and keeps a short run of them linked and
 * active ahead of the current one. Start picks the kit set, fills the pool and links the first
 * stretch. It then hands the first kit's lanes to WaypointMaster and starts obstacle spawning.
 * Kits call UpdateTrack through instance as they are enabled, and NewKit decides which prefab
 * fills each slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArtKitManager : MonoBehaviour 
{
	public static ArtKitManager instance;
	private ObstacleManager obManager;

	private int poolSize = 20;

	[HideInInspector]
	public ArtKit[] fullPool;

	public ArtKitSet artKitSet;
	private int kitsSpawned = 0;

    private int explicitIndex = -1;

	private bool oneshotSpawned = false;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy(){
		instance = null;
	}

    /// <summary>
    /// If no set is assigned, regular races with a negative level index use Level_0. Indexes 0 to 5
    /// load Level_n from the tutorial bundle, and 6 and up load it from "okitsets". Any other game
    /// mode uses Level_Endless.
    /// </summary>
    private void Start() {
        if (artKitSet == null) {
            if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace) {
                if (Global.CurrentLevelInfo.levelIndex < 0) {
                    artKitSet = (AssetBundleLoader.Instance.LoadTutorialAsset("tutorialokitsets", "OkitSets/Level_0") as GameObject).GetComponent<ArtKitSet>();
                } else if (Global.CurrentLevelInfo.levelIndex < 6) {
                    artKitSet = (AssetBundleLoader.Instance.LoadTutorialAsset("tutorialokitsets",
                        "OkitSets/Level_" + Global.CurrentLevelInfo.levelIndex) as GameObject)
                        .GetComponent<ArtKitSet>();
                } else {
                    artKitSet = (AssetBundleLoader.Instance.LoadAsset("okitsets",
                        "OkitSets/Level_" + Global.CurrentLevelInfo.levelIndex) as GameObject).GetComponent<ArtKitSet>();
                }
            } else {
                artKitSet = (AssetBundleLoader.Instance.LoadAsset("okitsets", "OkitSets/Level_Endless") as GameObject).GetComponent<ArtKitSet>();
            }
        }

        // The pool must exist before UpdateTrack and StartNodes index into it.
        GeneratePool();
        UpdateTrack(0);

		if(WaypointMaster.instance == null)
			GameObject.Find("/WaypointMaster").GetComponent<WaypointMaster>().ForceAwake(StartNodes(), true);
		else 
			WaypointMaster.instance.ForceAwake(StartNodes(), true);
		
		obManager = GetComponent<ObstacleManager>();
		obManager.StartObstacleSpawn(fullPool[0].startWaypoint.nodeForward);
	}

	

	void GeneratePool()
	{
		fullPool = new ArtKit[poolSize];
		// Slots are filled in order, so slot 0 gets the first NewKit result, which is a start
		// buffer kit. SetEnabled(false) hides each one without calling UpdateTrack.
		for(int i=0; i<fullPool.Length; i++)
		{
			GameObject newKit = Instantiate(NewKit());
			AssetBundleLoader.Instance.ReloadShaders(newKit);
			fullPool[i] = newKit.GetComponent<ArtKit>();
			fullPool[i].SetIndex(i);
			fullPool[i].SetEnabled(false);
		}
	}

	/// <summary>
	/// The first call picks a random start buffer kit. After that, explicit order cycles through
	/// explicitKits; otherwise one one-shot kit may be returned once, and everything else is a
	/// random generic kit. With forceNoOTA the set's own prefab is returned. Otherwise the prefab
	/// is loaded from the bundle and path at the same index, through the tutorial loader for the
	/// three named environments.
	/// </summary>
	GameObject NewKit()
	{
		if(kitsSpawned == 0)
		{
			kitsSpawned ++;
			int rand = Random.Range(0, artKitSet.startBufferKits.Length);

            if (AssetBundleLoader.Instance.forceNoOTA) {
                return artKitSet.startBufferKits[rand].gameObject;
            }
			if(Global.CurrentLevelInfo.enviromentName == "Game_Endless" || Global.CurrentLevelInfo.enviromentName == "Tutorial_01" || Global.CurrentLevelInfo.enviromentName == "Tutorial_02")
				return (GameObject)AssetBundleLoader.Instance.LoadTutorialAsset(artKitSet.startBufferKitsBundles[rand], artKitSet.startBufferKitsPaths[rand]);
			return (GameObject)AssetBundleLoader.Instance.LoadAsset(artKitSet.startBufferKitsBundles[rand], artKitSet.startBufferKitsPaths[rand]);
		}

        if (artKitSet.useExplicitOrder)
		{
            // Starts at -1 so the first explicit pick is index 0, and wraps back to 0 after the
            // last.
            explicitIndex++;

            if(explicitIndex >= artKitSet.explicitKits.Length)
            {
                explicitIndex = 0;
            }

            if (AssetBundleLoader.Instance.forceNoOTA) {
                return artKitSet.explicitKits[explicitIndex].gameObject;
            }	
			if(Global.CurrentLevelInfo.enviromentName == "Game_Endless" || Global.CurrentLevelInfo.enviromentName == "Tutorial_01" || Global.CurrentLevelInfo.enviromentName == "Tutorial_02")
				return (GameObject)AssetBundleLoader.Instance.LoadTutorialAsset(artKitSet.explicitBundles[explicitIndex], artKitSet.explicitKitsPaths[explicitIndex]);
			return (GameObject)AssetBundleLoader.Instance.LoadAsset(artKitSet.explicitBundles[explicitIndex], artKitSet.explicitKitsPaths[explicitIndex]);
		}

		if(!oneshotSpawned && artKitSet.oneShotKits != null && (artKitSet.oneShotKits.Length > 0))
		{
			// Becomes certain once more than 10 kits have been spawned; before that,
			// Random.Range(0,10) has a 1 in 10 chance of returning 1.
			if(kitsSpawned > 10 || Random.Range(0,10) == 1)
			{
				kitsSpawned ++;
				oneshotSpawned = true;
				int rand = Random.Range(0, artKitSet.oneShotKits.Length);				
            if (AssetBundleLoader.Instance.forceNoOTA) {
                return artKitSet.oneShotKits[rand].gameObject;
            }
			if(Global.CurrentLevelInfo.enviromentName == "Game_Endless" || Global.CurrentLevelInfo.enviromentName == "Tutorial_01" || Global.CurrentLevelInfo.enviromentName == "Tutorial_02")
				return (GameObject)AssetBundleLoader.Instance.LoadTutorialAsset(artKitSet.oneShotKitsBundles[rand], artKitSet.oneShotKitsPaths[rand]);
			return (GameObject)AssetBundleLoader.Instance.LoadAsset(artKitSet.oneShotKitsBundles[rand], artKitSet.oneShotKitsPaths[rand]);
			}
		}
		
		kitsSpawned ++;
		int randGeneric = Random.Range(0, artKitSet.genericKits.Length);			
        if (AssetBundleLoader.Instance.forceNoOTA) {
            return artKitSet.genericKits[randGeneric].gameObject;
        }
		if(Global.CurrentLevelInfo.enviromentName == "Game_Endless" || Global.CurrentLevelInfo.enviromentName == "Tutorial_01" || Global.CurrentLevelInfo.enviromentName == "Tutorial_02")
			return (GameObject)AssetBundleLoader.Instance.LoadTutorialAsset(artKitSet.genericKitsBundles[randGeneric], artKitSet.genericKitsPaths[randGeneric]);
		return (GameObject)AssetBundleLoader.Instance.LoadAsset(artKitSet.genericKitsBundles[randGeneric], artKitSet.genericKitsPaths[randGeneric]);
	}



	/// <summary>
	/// Runs kitDepth+1 steps from currentIndex, connecting each kit that has no nextKit to the
	/// following slot and enabling it. Indexes wrap to 1, not 0: with 20 slots, the step from 19
	/// links to slot 1, so the start kit in slot 0 is never reused.
	/// </summary>
	public void UpdateTrack(int currentIndex)
	{
		// De-activate the previous-previous kit
		if(fullPool[currentIndex].previousKit != null && fullPool[currentIndex].previousKit.previousKit != null)		
			fullPool[currentIndex].previousKit.previousKit.SetEnabledFromManager(false);

		for(int i=0; i<Global.kitDepth+1; i++)
		{
			int nextKitIndex = currentIndex + 1;
			if(nextKitIndex >= fullPool.Length)
				nextKitIndex = 1;

			if(fullPool[currentIndex].nextKit == null)
			{
				fullPool[currentIndex].ConnectKit(fullPool[nextKitIndex]);
				fullPool[currentIndex].SetEnabledFromManager(true);
			}

			currentIndex ++;
			if(currentIndex >= fullPool.Length)
				currentIndex = 1;
		}
	}

	/// <summary>
	/// Collects the node two steps forward of slot 0's start waypoint and every node to its right.
	/// These become WaypointMaster's starting nodes.
	/// </summary>
	public List<Waypoint> StartNodes()
	{
		List<Waypoint> result = new List<Waypoint>();

		result.Add(fullPool[0].startWaypoint.nodeForward.nodeForward);

		Waypoint w = fullPool[0].startWaypoint.nodeForward.nodeForward;

		while(true)
		{
			w = w.nodeRight;
			if(w == null) 
				break;
			result.Add(w);
		}
		return result;
	}

    /// <summary>
    /// Destroys pooled kits whose start waypoint lies more than 1000 units from the player car and
    /// leaves nearer ones in the scene. It then drops the pool and set references.
    /// </summary>
    public void Cleanup() {
        Vector3 pPos = Car.currentPlayer.transform.position;
        float cleanupDist = 1000;

        for (int i = 0; i < fullPool.Length; i++) {
            if (Vector3.Distance(fullPool[i].startWaypoint.transform.position, pPos) > cleanupDist) {
                Destroy(fullPool[i].gameObject);
            }
        }

        fullPool = null;
        artKitSet = null;
    }
}
