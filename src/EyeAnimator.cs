/*
 * Moves an eye texture to follow a bone. While the renderer is visible, a coroutine copies the
 * bone's local x and y into the material's texture offset, optionally flipping y.
 */
using UnityEngine;
using System.Collections;

public class EyeAnimator : MonoBehaviour 
{
	public Transform eyeBoneTransform;
	public int materialIndex;
	private Renderer renderer;
	private Material eyeMat;
	private Vector3 lastEyePos = Vector3.zero; 
	public float movementMultiplier = 95;
	public Vector2 baseOffset = Vector2.zero;
	public bool flipYAxis = true;
	public bool isVisible = true;

	void Start(){
		renderer = GetComponent<Renderer>();
		eyeMat = renderer.materials[materialIndex];
	}

	void OnBecameVisible(){
		isVisible = true;
		StartCoroutine(UpdateEyes());
	}

	void OnBecameInvisible(){
		isVisible = false;
	}

	IEnumerator UpdateEyes() {
		Vector3 newEyePos = Vector3.zero;
		Vector2 matOffset = Vector2.zero;

		if(eyeBoneTransform == null)
			yield break;

		while(isVisible){
			newEyePos = eyeBoneTransform.localPosition;

			if(flipYAxis)
				newEyePos.y *= -1;

			// The offset is baseOffset plus position times movementMultiplier, so a local x of
			// 0.01 with 95 shifts x by 0.95.
			if(newEyePos != lastEyePos){
				lastEyePos = newEyePos;
				matOffset.x = lastEyePos.x;
				matOffset.y = lastEyePos.y;
				eyeMat.mainTextureOffset = baseOffset + (matOffset * movementMultiplier);
			}
			yield return null;
		}
	}
}
