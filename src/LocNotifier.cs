/*
 * Lets UI buttons change the language through LocManager, either by stepping through the Languages
 * enum with wrap-around or by picking an index, and saves the choice each time. After every
 * language change, LocManager calls RefreshAllLocalizedText, which walks each root object of the
 * active scene and tells every localised label, URL opener and image switch to reload. Refreshes
 * only happen once Awake has set the static instance.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Recieves message from LocManager to say language has changed, updates all localised text objects in the game.
/// </summary>
public class LocNotifier : MonoBehaviour
{
    public static LocNotifier instance;

    public void ChangeToNextLanguage()
    {
        ChangeLanguage(true);
    }

    public void ChangeToPreviousLanguage()
    {
        ChangeLanguage(false);
    }

    void Awake()
    {
        instance = this;
    }

    void ChangeLanguage(bool increase)
    {
        // Wraps around: Spanish (10) plus one reaches the count of 11 and becomes English, and
        // English minus one becomes Spanish.
        int language = (int)LocManager.Instance.CurrentLanguage + (increase ? 1 : -1);
        int languageCount = System.Enum.GetValues(typeof(LocManager.Languages)).Length;
        if (language >= languageCount)
        {
            language = 0;
        }
        else if (language < 0)
        {
            language = languageCount - 1;
        }

        LocManager.Instance.SetLanguage((LocManager.Languages)language);
        LocManager.Instance.SaveLanguageSelection();
    }

    /// <summary>
    /// Takes the enum value unchecked and, unlike the stepping path, also reloads voice-over.
    /// </summary>
    public void ChangeLanguage(int a_language)
    {
        LocManager.Instance.SetLanguage((LocManager.Languages)a_language);
        LocManager.Instance.SaveLanguageSelection();

        //HACK: Call it here instead of LanguageButtonHighlights, that way we don't do it once for every button
        if (LanguageButtonHighlights.instance)
        {
            LanguageButtonHighlights.instance.UpdateLanguageButtonHighlights();
        }

        //Load all vo for the new language
        if (AudioManager.Instance != null)
        {            
            AudioManager.Instance.LoadVO();
        }
    }

    public void RefreshAllLocalizedText()
    {
        Scene activeScene = SceneManager.GetActiveScene();
        GameObject[] rootObjs = activeScene.GetRootGameObjects();

        for (int i = 0; i < rootObjs.Length; i++)
        {
            // Passing true includes inactive children, so hidden panels are already updated when
            // they are shown.
            UILocTextLabel[] allLocObjs = rootObjs[i].GetComponentsInChildren<UILocTextLabel>(true);

            for (int j = 0; j < allLocObjs.Length; j++)
            {
                allLocObjs[j].RefreshText();
            }

            LocalisedURLOpener[] urlOpeners = rootObjs[i].GetComponentsInChildren<LocalisedURLOpener>(true);

            for (int j = 0; j < urlOpeners.Length; j++)
            {
                urlOpeners[j].RefreshText();
            }

            LocalisedImageSwitch[] imageSwitchers = rootObjs[i].GetComponentsInChildren<LocalisedImageSwitch>(true);

            for (int j = 0; j < imageSwitchers.Length; j++)
            {
                imageSwitchers[j].UpdateImage();
            }
        }
    }
}
