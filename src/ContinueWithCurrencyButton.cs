/*
 * On enable, the button is made usable and shows the price when the lugnut balance covers
 * Global.continueGameCost; otherwise it is disabled and shows an earn prompt.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContinueWithCurrencyButton : MonoBehaviour
{
	public Text buttonText;

	private Button button;

	private void OnEnable()
	{
		if (this.button == null)
		{
			this.button = base.GetComponent<Button>();
		}
		if (Inventory.LugnutCount() < Global.continueGameCost)
		{
			this.buttonText.text = "EARN LUGNUTS TO CONTINUE";
			this.button.interactable = false;
		}
		else
		{
			this.button.interactable = true;
			this.buttonText.text = "USE " + Global.continueGameCost + " LUGNUTS TO CONTINUE";
		}
	}
}
