/*
 * Shows a gacha price read from a design text asset. Buying spends that many lightning bolts,
 * records the selected garage car as the blueprint owner and spawns a gacha scene for this zone
 * type. The store entry point charges nothing and picks a random garage car.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaPurchase : MonoBehaviour 
{
	public GachaZoneType type;

	GameObject gachaScene;

	public Text costText;
	int cost;

	void OnEnable()
	{
		TextAsset txt = AssetBundleLoader.Instance.LoadTutorialAsset("design", "OtherDesignOTA/GachaCost", false) as TextAsset;
		string foo = txt.text;
		costText.text = foo;
		// Whitespace around the number is accepted, but any other non-numeric text throws.
		cost = int.Parse(foo);
	}


	public void Purchase()
	{
		// While a spawned scene is alive, further purchases do nothing; Unity's null check also
		// treats a destroyed scene as gone.
		if (gachaScene != null)
			return;

		if (Inventory.SpendLightningBolts(cost,"gacha","gacha"))
		{
			Global.CurrentLevelInfo.gachaBlueprintOwner = Garage.instance.cars[Garage.instance.CurrentCarIndex ()].carPrefabName; 
			gachaScene = Instantiate(GachaHandler.GetGachaScene()) as GameObject;
			gachaScene.GetComponent<GachaHandler>().TriggerGacha(type);
		}


	}
	public void PurchaseFromStore()
	{
		Global.CurrentLevelInfo.gachaBlueprintOwner = Garage.instance.cars[Random.Range(0,Garage.instance.cars.Length)].carPrefabName; 
		gachaScene = Instantiate(GachaHandler.GetGachaScene()) as GameObject;
		gachaScene.GetComponent<GachaHandler>().TriggerGacha(GachaZoneType.Store);
	}
}
