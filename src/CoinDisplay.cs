/*
 * Writes the lugnut balance into this Text each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinDisplay : MonoBehaviour
{
	private void OnEnable()
	{
		base.GetComponent<Text>().text = Inventory.LugnutCount().ToString();
	}
}
