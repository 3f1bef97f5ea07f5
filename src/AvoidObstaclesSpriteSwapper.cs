/*
 * On enable, shows the untimed or timed sprite on this object's Image, depending on whether the
 * current level is untimed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvoidObstaclesSpriteSwapper : MonoBehaviour 
{
	public Sprite timedSprite;
	public Sprite untimedSprite;

	void OnEnable()
	{
		Image image = GetComponent<Image>();
		if(Global.CurrentLevelInfo.untimed)
		{
			image.sprite = untimedSprite;
		}
		else
		{
			image.sprite = timedSprite;
		}
	}
}
