/*
 * Serializable pairing of a car name with its sprite and texture.
 */
using System;
using UnityEngine;

[Serializable]
public class CarSprite
{
    public string carName;
    public Sprite carSprite;
    public Texture texture;
}
