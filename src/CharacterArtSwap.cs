using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the Image sprite to the art for the player car, the level's enemy car, or the garage's
/// current car.
/// </summary>
public class CharacterArtSwap : MonoBehaviour
{
	public bool checksEnemyCar;

	public CarSprite[] carSprites;

	public bool fireOnce;

	private bool hasFired;

	public bool checksCurrentCarIndex;

	public void OnEnable()
	{
		// With fireOnce set, runs only on the first enable that gets past the no-car check.
		if (this.fireOnce && this.hasFired)
		{
			return;
		}
		Image component = base.GetComponent<Image>();
		string b = string.Empty;
		// Without a player car this returns early, even when checksCurrentCarIndex would supply a
		// name.
		if (!this.checksEnemyCar && Global.CurrentCarObject == null)
		{
			Debug.LogWarning("No car selected");
			return;
		}
		if (!this.checksEnemyCar && Global.CurrentCarObject != null)
		{
			b = Global.CurrentCarObject.name;
		}
		else if (this.checksEnemyCar)
		{
			b = Garage.instance.cars[Global.CurrentLevelInfo.enemyCarID].carPrefabName;
		}
		// Takes priority over the player and enemy choice.
		if (this.checksCurrentCarIndex)
		{
			b = Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName;
		}
		for (int i = 0; i < this.carSprites.Length; i++)
		{
			if (b == this.carSprites[i].carName)
			{
				if (this.carSprites[i].carSprite != null)
				{
					component.sprite = this.carSprites[i].carSprite;
				}
				else
				{
					// Without a serialized sprite, the art is loaded from the "uisprites" bundle
					// under the name with "Character" replaced by "HS", pivoted at its centre.
					string assetName = this.carSprites[i].carName.Replace("Character", "HS");
					Texture2D texture2D = AssetBundleLoader.Instance.LoadAsset("uisprites", assetName, false) as Texture2D;
					component.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, (float)texture2D.width, (float)texture2D.height), new Vector2(0.5f, 0.5f));
				}
				break;
			}
		}
		this.hasFired = true;
	}
}
