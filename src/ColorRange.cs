/*
 * One band of a health bar's fill fraction, from min to max, with its colour.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorRange
{
    public float min;
    public float max;
    public Color color;
}
