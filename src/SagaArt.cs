/*
 * Each frame, sets this object's local z to the parent RectTransform's bottom offset times
 * movementMultiplier plus an offset, and keeps the UI camera's field of view at cameraFOV. Screens
 * more than 1.8 times taller than wide, checked on enable, use a fixed offset of 1000 instead of
 * zOffset.
 */
using UnityEngine;

public class SagaArt : MonoBehaviour
{
	RectTransform parentTrans;
	Vector3 defaultPos;
	public float zOffset;

	bool isSuperWide = false;

	public float movementMultiplier = 1.1f;
	public float cameraFOV = 15f;

	float superWideAspectZOffset = 1000;

	// Use this for initialization
	void Start ()
	{
		parentTrans = transform.parent.GetComponent<RectTransform>();
		defaultPos = transform.position;
	}

	void OnEnable()
	{
		// Example: 1125 wide by 2436 high gives 2.17, so super wide; 1080 by 1920 gives 1.78, so
		// not.
		float aspectRatio = (float)Screen.height / Screen.width;
		isSuperWide = aspectRatio > 1.8f;
		MenuLogic.instance.uiCam.orthographic = false;
	}

	void OnDisable()
	{
		MenuLogic.instance.uiCam.orthographic = false;
	}

	// Update is called once per frame
	void Update ()
	{
		Vector3 tempPos = this.transform.localPosition;
		if(isSuperWide)
		{
			tempPos.z = parentTrans.offsetMin.y * movementMultiplier + superWideAspectZOffset;
		}
		else
		{
			tempPos.z = parentTrans.offsetMin.y * movementMultiplier + zOffset;
		}
		this.transform.localPosition = tempPos;
		if(MenuLogic.instance.uiCam.fieldOfView != cameraFOV)
		{
			MenuLogic.instance.uiCam.fieldOfView = cameraFOV;
		}
	}
}
