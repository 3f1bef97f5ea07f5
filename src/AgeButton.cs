using UnityEngine;
using UnityEngine.UI;

public class AgeButton : MonoBehaviour 
{
	public Slider ageSlider;
	public GameObject content;
	private Button button;

	// Use this for initialization
	void Start () 
	{
		button = GetComponent<Button>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Checked every frame, so the button and content stay off until the slider is above zero.
		content.SetActive(ageSlider.value > 0);
		button.interactable = ageSlider.value > 0;
	}
}
