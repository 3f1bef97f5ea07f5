using UnityEngine;
using UnityEngine.UI;

public class CoinDisplay : MonoBehaviour
{
	private void OnEnable()
	{
		Text component = base.GetComponent<Text>();
		// Shows the balance only when enabled; later spending does not update the text.
		component.text = Inventory.LugnutCount().ToString();
	}
}
