/*
 * Each frame, copies the slider's whole-number value to this Text label and saves it under the
 * "userAge" PlayerPrefs key whenever it changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgeDisplay : MonoBehaviour 
{
	Text ageText;
	public Slider slider;

	int age = 12;

	void Start () 
	{
		ageText = GetComponent<Text>();
	}

	void Update () 
	{
		if (age != (int)slider.value)
		{
			age = (int)slider.value;
			PlayerPrefs.SetInt("userAge", age);
			ageText.text = age.ToString();
		}
	}
}
