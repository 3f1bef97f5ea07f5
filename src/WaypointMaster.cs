/*
 * WaypointMaster gathers the Waypoint children under one object, finds the spawn nodes among them
 * and measures the race length in nodes. It then hands out start nodes one at a time. In scenes
 * named Game or Thunder_Hollow it sets itself up in Awake. Elsewhere ForceAwake must be called,
 * passing the start nodes when endless mode is used. GetNearestNode does a linear scan over the
 * same cached child list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class WaypointMaster : MonoBehaviour {
	/// <summary>
	/// Set by the most recent Awake; a later master replaces an earlier one.
	/// </summary>
	public static WaypointMaster instance;

	[HideInInspector]
	public WaypointEditorState currentState;

	public List<Waypoint> startNodes;
	int startNodeIndex;

	public bool snapToVert = false;

	int raceLength;

	//Array of nodes in the scene
	Waypoint[] wayPoints;

	void Awake() {
		instance = this;
		if (SceneManager.GetActiveScene().name == "Game" || SceneManager.GetActiveScene().name == "Thunder_Hollow") {
			ForceAwake(null, false);
		}
	}

	public void ForceAwake(List<Waypoint> newStartNodes, bool endlessMode) {
		if (endlessMode) {
			// The endless path also calls ParseStartNodes, which uses up index 0, so the next
			// GetStartNode call starts at index 1.
			startNodes =  newStartNodes;
			ParseStartNodes();
		} else {
			FindStartNodes();
		}
		FindRaceLength();
	}

	void FindStartNodes() {
		if (wayPoints == null) {
			wayPoints = GetComponentsInChildren<Waypoint>();
		}
		startNodes = new List<Waypoint>();
		for (int i = 0; i < wayPoints.Length; i++) {
			if (wayPoints[i].startNode) {
				startNodes.Add(wayPoints[i]);
			}
		}
	}

	public int RaceLength() {
		return raceLength;
	}

	void FindRaceLength() {
		// Counts nodes from the first start node forward until the chain ends or reaches another
		// start node, with 1000 as the limit. For start → A → B → end, the count is 3.
		int raceLength = 1;
		Waypoint nextNode = startNodes[0];
		for (; raceLength < 1000; raceLength++) {
			nextNode = nextNode.nodeForward;
			if (nextNode == null) {
				break;
			}
			if (nextNode.startNode) {
				break;
			}
		}
		this.raceLength = raceLength;
	}

	public Waypoint GetStartNode() {
		// Only at the first call: if the first start node has no left neighbour, the list is
		// reversed.
		if (startNodeIndex == 0 && startNodes[startNodeIndex].nodeLeft == null) {
			startNodes.Reverse();
		}
		if (startNodeIndex >= startNodes.Count) {
			// Once every start node has been handed out, the backward neighbours are handed out in
			// the same order. With 3 start nodes, index 3 returns startNodes[0].nodeBackward, and
			// at index 6 the list indexer throws.
			return startNodes[startNodeIndex++ - startNodes.Count].nodeBackward;
		}
		return startNodes[startNodeIndex++];
	}

	public Waypoint ParseStartNodes() {
		if (startNodeIndex == 0 && startNodes[startNodeIndex].nodeLeft == null) {
			startNodes.Reverse();
		}
		if (startNodeIndex >= startNodes.Count) {
			return startNodes[startNodeIndex++ - startNodes.Count].nodeBackward;
		}
		return startNodes[startNodeIndex++];
	}

	public Waypoint GetNearestNode(Vector3 comparePos) {
		if (wayPoints == null) {
			wayPoints = GetComponentsInChildren<Waypoint>();
		}
		// With no child waypoints, closestNode stays -1 and the indexer throws.
		int closestNode = -1;
		float closestDistance = float.PositiveInfinity;
		float distance = float.PositiveInfinity;
		for (int i = 0; i < wayPoints.Length; i++) {
			distance = Vector3.Distance(comparePos, wayPoints[i].transform.position);
			if (distance < closestDistance) {
				closestDistance = distance;
				closestNode = i;
			}
		}
		return wayPoints[closestNode];
	}
}
