/*
 * Waypoint is a node in a linked track graph, with forward, backward, left and right neighbours
 * and flags for spawn, finish and mid-air nodes. Each node turns the chain previous, self, next
 * and next-next into four control points and stores their positions. It then interpolates from
 * itself to its forward node, either linearly or along a Catmull-Rom curve. NextSplinePos walks
 * that curve in fixed steps to find the next point at least a given distance away. In the editor,
 * gizmos draw the node as a cube coloured by lane, its side links and its spline segment.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour {

	[Header("Waypoint Settings")]
	[Tooltip("Setting the lane helps with auto-linking when editing")]
	public int lane;
	[Tooltip("This will turn this node into a spawn point")]
	public bool startNode;
	[Tooltip("Optimally, there should never be a duplicate index in a single lane")]
	public int index;
	public Waypoint nodeForward;
	public Waypoint nodeLeft;
	public Waypoint nodeRight;
	public Waypoint nodeBackward;
	[Tooltip("This will force the player into another lane")]
	public ForceDirection forcePlayerDirection;
	public bool midAirNode;
	public bool finishNode;
	public bool noObstacles;
	public bool isSplitLane;

	public bool linear;

	bool isArtKitStartNode;

	/// <summary>
	/// Base edge length of the gizmo cube, in world units.
	/// </summary>
	static float gizmboSize = 2f;

	public ArtKit ownerKit { get; private set; }
	/// <summary>
	/// Cached from the transform in Awake and again in OnEnable; Position() returns this cached
	/// value, while RealPosition() reads the live transform.
	/// </summary>
	Vector3 pos;
	Vector3 up;

	//For spline races
	bool hasGeneratedList;
	public Transform[] controlPointsList;
	public Vector3[] controlPointVectors;
	public bool isLooping;

	/// <summary>
	/// One object reused for every NextSplinePos result, so each call overwrites what the previous
	/// call returned.
	/// </summary>
	SplinePosition preAllocSplinePos = new SplinePosition();
	Vector3 preAllocNewPos = Vector3.zero;

	void Awake() {
		pos = transform.position;
		up = transform.up;
		if (startNode) {
			GenereateSplineList();
		}
	}

	void OnEnable() {
		pos = transform.position;
		StorePositions();
	}

	public void RegenerateList() {
		GenereateSplineList();
		int i = 0;
		// Rebuilds this node and up to four nodes behind it (i runs 0 to 3), because their control
		// points can refer to this node or its neighbours.
		for (Waypoint node = nodeBackward; i <= 3 && node != null; node = node.nodeBackward, i++) {
			node.GenereateSplineList();
		}
	}

	public void ClearSplines() {
		controlPointsList = new Transform[4];
	}

	public void GenereateSplineList() {
		// Control point slots: 0 previous node, 1 this node, 2 next node, 3 the node after next. A
		// missing neighbour falls back to this node or to the next node.
		if (controlPointsList == null || controlPointsList.Length < 4) {
			controlPointsList = new Transform[4];
		}
		if (nodeBackward != null) {
			controlPointsList[0] = nodeBackward.transform;
		} else {
			controlPointsList[0] = this.transform;
		}
		controlPointsList[1] = this.transform;
		Transform nextNode = this.transform;
		if (nodeForward != null) {
			nextNode = nodeForward.transform;
		}
		controlPointsList[2] = nextNode;
		if (nodeForward == null) {
			// With no forward node, slot 3 keeps its old value and positions are neither stored
			// nor marked generated.
			return;
		}
		if(nodeForward.nodeForward != null) {
			nextNode = nodeForward.nodeForward.transform;
		}
		controlPointsList[3] = nextNode;
		StorePositions();
		hasGeneratedList = true;
	}

	void StorePositions() {
		if (controlPointVectors == null || controlPointVectors.Length < 4) {
			controlPointVectors = new Vector3[4];
		}
		for (int i = 0; i < controlPointsList.Length; i++) {
			// Null slots are skipped, so their vectors keep whatever position they held before.
			if (controlPointsList[i]) {
				controlPointVectors[i] = controlPointsList[i].position;
			}
		}
	}

	public float DistanceForward() {
		// Measures from this node's cached position to the forward node's live position; throws
		// when there is no forward node.
		return Vector3.Distance(pos, nodeForward.RealPosition());
	}

	public Vector3 Position() {
		return pos;
	}

	public Vector3 RealPosition() {
		return transform.position;
	}

	public Vector3 UpVector() {
		return up;
	}

	/// <summary>
	/// Wraps neighbour indices for a four-entry list: -1 becomes 3, 4 becomes 0, and 5 becomes 1.
	/// </summary>
	int ClampListPos(int pos) {
		if (pos < 0) {
			pos = controlPointsList.Length - 1;
		}
		if (pos > controlPointsList.Length) {
			pos = 1;
		}
		else if (pos > controlPointsList.Length - 1) {
			pos = 0;
		}
		return pos;
	}

	Vector3 ReturnCatmullRom(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
		// Catmull-Rom polynomial between p1 and p2: at t = 0 the sum is p1, and at t = 1 the terms
		// cancel to p2. p0 and p3 only shape the tangents.
		Vector3 v1 = 0.5f * ((2 * p1));
		Vector3 v2 = 0.5f * (p2 - p0);
		Vector3 v3 = 0.5f * ((2 * p0) - (5 * p1) + (4 * p2) - p3);
		Vector3 v4 = 0.5f * (-p0 + (3 * p1) - (3 * p2) + p3);

		return v1 + (v2 * t) + (v3 * t * t) + (v4 * t * t * t);
	}

	public Vector3 SplinePositionAtPoint(float t) {
		if (!hasGeneratedList) {
			GenereateSplineList();
		}
		if (linear) {
			// LerpUnclamped lets t above 1 extrapolate past the forward node instead of stopping
			// at it.
			return Vector3.LerpUnclamped(controlPointVectors[1], controlPointVectors[2], t);
		}
		return ReturnCatmullRom(t, controlPointVectors[0], controlPointVectors[1], controlPointVectors[2], controlPointVectors[3]);
	}

	public SplinePosition NextSplinePos(Vector3 currentPos, float currentLerpValue, float minDistance) {
		preAllocNewPos = SplinePositionAtPoint(currentLerpValue);
		// SqrMagnitude means minDistance is compared as a squared distance. The value advances in
		// 0.05 steps and stops at 1.5 at most; for example, if the point at 0.10 is the first far
		// enough away from 0, two steps are taken.
		while (Vector3.SqrMagnitude(preAllocNewPos - currentPos) < minDistance && currentLerpValue < 1.5f) {
			currentLerpValue += 0.05f;
			preAllocNewPos = SplinePositionAtPoint(currentLerpValue);
		}
		preAllocSplinePos.SetSplinePosition(preAllocNewPos, currentLerpValue);
		return preAllocSplinePos;
	}

	public void SetArtKitOwner(ArtKit newOwner, bool starterNode) {
		ownerKit = newOwner;
		isArtKitStartNode = starterNode;
	}

	public bool IsEndKit() {
		// True when this node was registered as its kit's start node and a kit owner is set.
		if (isArtKitStartNode && ownerKit != null) {
			return true;
		}
		return false;
	}

	public void SetUsed(bool newState) {
		// Only a kit's start node can enable the kit, but any node belonging to a kit can disable
		// it.
		if (newState && isArtKitStartNode && ownerKit) {
			ownerKit.SetEnabled(true);
		} else if (!newState && ownerKit != null) {
			ownerKit.SetEnabled(false);
		}
	}

	void OnDrawGizmos() {
		// Unselected nodes draw nothing in play mode; selected nodes still draw through
		// OnDrawGizmosSelected.
		if (Application.isPlaying) { return; }
		DrawNodeCube(false);
		DrawConnectionLines();
	}

	void OnDrawGizmosSelected() {
		DrawNodeCube(true);
		DrawConnectionLines();
	}

	void DrawNodeCube(bool selected) {
		Vector3 nodeSize = new Vector3(gizmboSize, gizmboSize, gizmboSize);
		if (selected) {
			Gizmos.color = Color.green;
			// With gizmboSize 2, a selected cube is 4 units wide, and a selected start node
			// doubles again to 8.
			nodeSize *= 2;
		}
		else {
			switch (lane) {
				case 0: { Gizmos.color = new Color(1, .5f, 0, 0.5f); break; }
				case 1: { Gizmos.color = new Color(1, 1, 0, 0.5f); break; }
				case 2: { Gizmos.color = new Color(0.5f, 1, 0, 0.5f); break; }
				case 3: { Gizmos.color = new Color(0, 1, 0, 0.5f); break; }
				case 4: { Gizmos.color = new Color(1, 1, 0.5f, 0.5f); break; }
				case 5: { Gizmos.color = new Color(0, 1, 1, 0.5f); break; }
				case 6: { Gizmos.color = new Color(0, 0.5f, 1, 0.5f); break; }
			}
			// Red marks a node missing a left or right neighbour and overrides the lane colour;
			// lanes outside 0 to 6 keep the current gizmo colour.
			if (nodeLeft == null || nodeRight == null) {
				Gizmos.color = new Color(1,0,0,0.5f);
			}
		}
		if (startNode) {
			Gizmos.color = new Color(0.5f, 0, 1, 0.75f);
		}
		if (startNode) {
			Gizmos.DrawCube(transform.position, nodeSize * 2);
		} else {
			Gizmos.DrawCube(transform.position, nodeSize);
		}
	}

	void DrawConnectionLines() {
		// Plain forward and backward lines are drawn only when the control list has fewer than
		// three entries; otherwise the curve stands in for them.
		if (controlPointsList.Length < 3) {
			if (nodeForward != null) {
				Gizmos.DrawLine(transform.position, nodeForward.transform.position);
			}
			if (nodeBackward != null) {
				Gizmos.DrawLine(transform.position, nodeBackward.transform.position);
			}
		}
		if (nodeLeft != null) {
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(transform.position, nodeLeft.transform.position);
		}
		if (nodeRight != null) {
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(transform.position, nodeRight.transform.position);
		}
		for (int node = 0; node < controlPointsList.Length; node++) {
			// Without looping, a four-point list draws only index 1, the segment from this node to
			// its forward node.
			if ((node == 0 || node == controlPointsList.Length - 2 || node == controlPointsList.Length - 1) && !isLooping) {
				continue;
			}
			DisplayCatmullRomSpline(node);
		}
	}

	void DisplayCatmullRomSpline(int pos) {
		for (int i = 0; i < controlPointsList.Length; i++) {
			if (controlPointsList[i] == null) {
				Debug.LogWarning("This waypoint has a linking error", this);
				return;
			}
		}
		Vector3 p1 = controlPointsList[ClampListPos(pos - 1)].position;
		Vector3 p2 = controlPointsList[pos].position;
		Vector3 p3 = controlPointsList[ClampListPos(pos + 1)].position;
		Vector3 p4 = controlPointsList[ClampListPos(pos + 2)].position;
		Vector3 pLoop = Vector3.zero;
		// Samples t = 0, 0.25, 0.5 and 0.75, draws three short segments, and then the final line
		// to p3 closes the curve at t = 1.
		for (float loop = 0; loop < 1; loop += 0.25f) {
			Vector3 newPos = ReturnCatmullRom(loop, p1, p2, p3, p4);

			if (loop == 0) {
				pLoop = newPos;
			}
			else {
				Gizmos.DrawLine(pLoop, newPos);
				pLoop = newPos;
			}
		}
		Gizmos.DrawLine(pLoop, p3);
	}
}
