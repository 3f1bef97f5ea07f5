/*
 * Holds inspector settings for placing a prop prefab: layer mask, scale variation and random Y
 * rotation; the component runs no logic of its own.
 */
using UnityEngine;

public class PropMaster : MonoBehaviour
{
	public GameObject propPrefab;
	public LayerMask layerMask;
	[Range (0.0f, 1.0f)]
	public float scaleVariation;
	public bool randomYRotation = false;

	private bool forceLowQuality = false;

	// Use this for initialization
	void Start ()
	{

	}
}
