// The car prefabs the vehicle table names, registered under their prefab names.
using UnityEngine;

public static partial class Scenes
{
    static void RegisterCars()
    {
    }
}
