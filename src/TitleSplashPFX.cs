/*
 * Mirrors the static visible flag onto the pfx object's active state, calling SetActive only on
 * frames when the flag has changed.
 */
using UnityEngine;

public class TitleSplashPFX : MonoBehaviour
{
	[SerializeField]
	GameObject pfx = null;

	private bool prevVisible = true;

	public static bool visible = true;

	// Update is called once per frame
	void Update ()
	{
		if(TitleSplashPFX.visible != prevVisible)
		{
			prevVisible = TitleSplashPFX.visible;
			pfx.gameObject.SetActive(prevVisible);
		}
	}
}
