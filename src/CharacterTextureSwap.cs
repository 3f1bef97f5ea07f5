using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RawImage version for the player or enemy car. A car with no matching entry leaves the texture
/// unchanged but still counts as fired.
/// </summary>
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
		RawImage component = base.GetComponent<RawImage>();
		string b = string.Empty;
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
		for (int i = 0; i < this.carSprites.Length; i++)
		{
			if (b == this.carSprites[i].carName)
			{
				component.texture = this.carSprites[i].texture;
				break;
			}
		}
		this.hasFired = true;
	}
}
