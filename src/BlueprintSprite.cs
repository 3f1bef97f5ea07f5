/*
 * Serializable pairing of a car name with its blueprint sprite.
 */
using System;
using UnityEngine;

[Serializable]
public class BlueprintSprite
{
    public string carName;
    public Sprite blueprintSprite;
}
