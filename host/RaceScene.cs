// The start's race scenes (build index 2 and up), one for each environment the level table names.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void RegisterRace()
    {
    }
}
