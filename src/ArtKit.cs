/*
 * Positions a pooled track segment and links its lane waypoints to the next segment's. Awake marks
 * both edge rows of waypoints as linear and registers this kit as their owner. ConnectKit snaps
 * the next kit onto endPoint and joins the lanes one by one. The enable methods let the manager
 * recycle kits.
 */
using UnityEngine;

public class ArtKit : MonoBehaviour 
{	
	public Transform endPoint;
	public Waypoint startWaypoint;
	public Waypoint endWaypoint;

	[HideInInspector] 
	public ArtKit nextKit;
	[HideInInspector] 
	public ArtKit previousKit;
	private bool isInUse;
	private int index;

	void Awake()
	{		
		// Set the start edge
		Waypoint tempNode = startWaypoint;
		while(tempNode != null)
		{
			tempNode.linear = true;
			tempNode.SetArtKitOwner(this, true);
			tempNode = tempNode.nodeRight;
		}

		// Set the end edge
		tempNode = endWaypoint;
		while(tempNode != null)
		{
			tempNode.linear = true;
			tempNode.SetArtKitOwner(this, false);
			tempNode = tempNode.nodeRight;
		}
	}
		
	public void ConnectKit(ArtKit nextKit)
	{
        nextKit.transform.position = endPoint.position;
        nextKit.transform.rotation = endPoint.rotation;

		nextKit.SetPreviousKit(this);
		
		// Get the edges for our start and endways
		Waypoint outEdge = endWaypoint;
		Waypoint inEdge = nextKit.startWaypoint;
		
		// Connect them
		while(true){
			outEdge.nodeForward = inEdge;
			inEdge.nodeBackward = outEdge;
			
			if(outEdge.nodeRight != null && inEdge.nodeRight != null){
				outEdge = outEdge.nodeRight;
				inEdge = inEdge.nodeRight;
			} else {
				break;
			}
			inEdge.RegenerateList();
		}
	}

	// For the Game manager only
	public void SetIndex(int newIndex)
	{
		index = newIndex;
	}	

	public void SetEnabledFromManager(bool newState)
	{
		gameObject.SetActive(newState);
		isInUse = newState;

		nextKit = null;
	}

	/// <summary>
	/// Enabling first asks the manager to extend the track from this kit's pool index.
	/// SetEnabledFromManager does not call back into the manager, and it clears nextKit.
	/// </summary>
	public void SetEnabled(bool newState)
	{		
		if(newState)
			ArtKitManager.instance.UpdateTrack(index);

		gameObject.SetActive(newState);
		isInUse = newState;
	}

	public bool IsInUse()
	{
		return isInUse;
	}

	public void SetPreviousKit(ArtKit newKit)
	{
		previousKit = newKit;
	}
}
