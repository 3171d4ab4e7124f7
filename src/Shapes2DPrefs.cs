/*
 * Asset holding one setting: pixels per unit, default 100.
 */
using UnityEngine;

public class Shapes2DPrefs : ScriptableObject
{
    public float pixelsPerUnit = 100f;
}
