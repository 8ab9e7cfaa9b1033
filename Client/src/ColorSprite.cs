using System;
using UnityEngine;

/// <summary>
/// A player color: the body prefab for color and the tint (color2) for its particles and fire.
/// </summary>
[Serializable]
public class ColorSprite
{
    public Color color;
    public Color color2;
    public GameObject prefab;
}
