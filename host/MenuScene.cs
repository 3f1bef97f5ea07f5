// The start's menu scenes: MainMenu (build index 0) and Interum (1).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void RegisterMenu()
    {
        Engine.RegisterScene("MainMenu", 0, MainMenu);
    }

    static void MainMenu()
    {
        GameObject canvas = new GameObject("Canvas");
        Text version = Add<Text>("VersionNumber", canvas.transform);
        version.gameObject.AddComponent<VersionNumber>();

        GameObject ageGate = UI("AgeGate", canvas.transform);
        Slider slider = Add<Slider>("AgeSlider", ageGate.transform);
        slider.minValue = 0; slider.maxValue = 99; slider.wholeNumbers = true;
        AgeDisplay ageDisplay = Add<Text>("AgeLabel", ageGate.transform).gameObject.AddComponent<AgeDisplay>();
        ageDisplay.slider = slider;
        Button confirm = Add<Button>("ConfirmAge", ageGate.transform);
        AgeButton ageButton = confirm.gameObject.AddComponent<AgeButton>();
        ageButton.ageSlider = slider;
        ageButton.content = UI("ConfirmAgeContent", confirm.transform);

        Button quit = Add<Button>("Quit", canvas.transform);
        quit.onClick.AddListener(quit.gameObject.AddComponent<QuitButton>().Quit);
    }
}
