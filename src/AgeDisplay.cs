using UnityEngine;
using UnityEngine.UI;

public class AgeDisplay : MonoBehaviour 
{
	Text text;
	public Slider slider;

	/// <summary>
	/// Starts at 12, so a slider at 12 is never saved until it changes.
	/// </summary>
	int age = 12;

	void Start () 
	{
		text = GetComponent<Text>();
	}

	void Update () 
	{
		// Saves and redraws only when the whole-number value changes.
		if (age != (int)slider.value)
		{
			age = (int)slider.value;
			PlayerPrefs.SetInt("userAge", age);
			text.text = age.ToString();
		}
	}
}
