/*
 * Sets this object's RawImage texture from the carSprites entry named after the player's car, or
 * the enemy car when checksEnemyCar is set; with fireOnce it runs only on the first enable that
 * gets past the no-car check.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterTextureSwap : MonoBehaviour
{
	public bool checksEnemyCar;

	public CarSprite[] carSprites;

	public bool fireOnce;

	private bool hasFired;

	private void OnEnable()
	{
		if (this.fireOnce && this.hasFired)
		{
			return;
		}
		RawImage rawImage = base.GetComponent<RawImage>();
		string carName = string.Empty;
		if (!this.checksEnemyCar && Global.CurrentCarObject == null)
		{
			Debug.LogWarning("No car selected");
			return;
		}
		if (!this.checksEnemyCar && Global.CurrentCarObject != null)
		{
			carName = Global.CurrentCarObject.name;
		}
		else if (this.checksEnemyCar)
		{
			carName = Garage.instance.cars[Global.CurrentLevelInfo.enemyCarID].carPrefabName;
		}
		for (int i = 0; i < this.carSprites.Length; i++)
		{
			if (carName == this.carSprites[i].carName)
			{
				rawImage.texture = this.carSprites[i].texture;
				break;
			}
		}
		// This is set even when no entry matched.
		this.hasFired = true;
	}
}
