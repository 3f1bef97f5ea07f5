/*
 * Gathers every loaded Text component, inactive ones and assets included, keeps those whose text
 * looks translatable, and writes them to a CSV named after the active scene. A text is dropped if
 * it is empty, a number, a single character, or contains '%' or ':'. It is also dropped if a later
 * entry in the array has the same text, so of several copies only the last one survives. Each row
 * gets a sequence number, an ID made of the GameObject name plus its instance ID, and the quoted
 * text.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.IO;

public class TextStripper : MonoBehaviour
{
	void Start()
	{
		Object[] allTextObjects = Resources.FindObjectsOfTypeAll(typeof(Text));

		List<Text> validLocTexts = new List<Text>();

		for(int i = 0; i < allTextObjects.Length; ++i)
		{
			Text current = (Text)allTextObjects[i];
			if(current.text == string.Empty)
			{
				current = null;
				continue;
			}
			int parsedInt;
			if(int.TryParse(current.text, out parsedInt))
			{
				current = null;
				continue;
			}

			float parsedFloat;
			if(float.TryParse(current.text, out parsedFloat))
			{
				current = null;
				continue;
			}

			if(current.text.Length == 1)
			{
				current = null;
				continue;
			}

			if(current.text.Contains("%"))
			{
				current = null;
				continue;
			}

			if(current.text.Contains(":"))
			{
				current = null;
				continue;
			}

			if(i < allTextObjects.Length-1 && current != null)
			{
				//This removes most duplications.. 
				for(int j = i+1; j < allTextObjects.Length; ++j)
				{
					Text duplicationCheck = (Text)allTextObjects[j];
					// Skips the entry if it is the same component being checked.
					if(duplicationCheck == current)
					{
						continue;
					}

					if(duplicationCheck.text == current.text)
					{
						//DuplicationDetected!
						current = null;
						break;
					}
				}
			}

			if(current != null)
			{
				validLocTexts.Add(current);
			}
		}

		string csvString = "TEXT_SEQ, TEXT_ID, TEXT_STRING\n";
		for(int i = 0; i < validLocTexts.Count; ++i)
		{
			// Newlines and surrounding spaces are dropped from the exported copy only, and the text
			// is quoted so that its commas stay in one column.
			string exportedText = validLocTexts[i].text.Replace("\n", string.Empty).Trim().Replace("\"", "\"\"");
			// Example: a third kept text "Play" on a GameObject named Label gives the row 2,Label_
			// followed by its instance ID, then ,"Play".
			csvString += (i + "," + validLocTexts[i].gameObject.name + "_" + validLocTexts[i].gameObject.GetInstanceID() + ",\"" + exportedText + "\"\n");
		}

		// ASCII encoding writes any non-ASCII character as '?'.
		byte[] csvData = System.Text.Encoding.ASCII.GetBytes(csvString);
		// The file goes to a fixed drive path, and File.Create overwrites any file already there.
		FileStream csvFile = File.Create("E:/" + SceneManager.GetActiveScene().name + ".csv");
		csvFile.Write(csvData, 0, csvData.Length);
		csvFile.Close();

		Debug.Log("Finished parsing texts.. total = " + validLocTexts.Count);
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
