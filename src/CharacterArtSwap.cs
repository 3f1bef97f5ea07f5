/*
 * Sets this object's Image sprite from the carSprites entry named after the player's car, the
 * enemy car or the garage selection, loading it from the uisprites bundle when the entry has no
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterArtSwap : MonoBehaviour
{
	public bool checksEnemyCar;

	public CarSprite[] carSprites;

	public bool fireOnce;

	private bool hasFired;

	public bool checksCurrentCarIndex;

	public void OnEnable()
	{
		if (this.fireOnce && this.hasFired)
		{
			return;
		}
		Image image = base.GetComponent<Image>();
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
		// This overrides either choice above, but when checksEnemyCar is false the no-car warning
		// still returns first.
		if (this.checksCurrentCarIndex)
		{
			carName = Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName;
		}
		for (int i = 0; i < this.carSprites.Length; i++)
		{
			if (carName == this.carSprites[i].carName)
			{
				if (this.carSprites[i].carSprite != null)
				{
					image.sprite = this.carSprites[i].carSprite;
				}
				else
				{
					// Replacing "Character" with "HS" turns "Character_A" into "HS_A"; the sprite
					// covers the whole texture with a centred pivot.
					string assetName = this.carSprites[i].carName.Replace("Character", "HS");
					Texture2D artTexture = AssetBundleLoader.Instance.LoadAsset("uisprites", assetName, false) as Texture2D;
					image.sprite = Sprite.Create(artTexture, new Rect(0f, 0f, artTexture.width, artTexture.height), new Vector2(0.5f, 0.5f));
				}
				break;
			}
		}
		// This is set even when no entry matched, so fireOnce stops later retries.
		this.hasFired = true;
	}
}
