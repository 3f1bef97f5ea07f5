/*
 * Each time the object is enabled, sets the label to the localized muted or unmuted text, read
 * from the SFX or music mute state that isSFXButton selects.
 */
using UnityEngine;
using UnityEngine.UI;


public class AudioSettingToggles : MonoBehaviour
{
	public Text text;
	private Button button;

	public int unmutedTextID;
	public int mutedTextID;

	public bool isSFXButton = true; // if false, it is for the music button

	public void OnEnable()
	{
		if(!button)
		{
			button = GetComponent<Button>();
		}
		
		// The label is set only on enable, so it does not follow mute changes made while the
		// object stays active.
		if(isSFXButton)
		{
			if(AudioManager.Instance.SFXMuted())
			{
				text.text =  LocManager.Instance.Get(mutedTextID);
			}
			else
			{
				text.text =  LocManager.Instance.Get(unmutedTextID);
			}
		}
		else if(isSFXButton == false)
		{
			if(AudioManager.Instance.MusicMuted())
			{
				text.text =  LocManager.Instance.Get(mutedTextID);
			}
			else
			{
				text.text =  LocManager.Instance.Get(unmutedTextID);
			}
		}
	}
}
