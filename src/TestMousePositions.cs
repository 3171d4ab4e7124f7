/*
 * Each frame, stores the pointer's pixel position within this object's subscene as the list's only
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestMousePositions : MonoBehaviour
{
    public List<Vector2> mousePositions;
    void Update()
    {
        mousePositions = new List<Vector2>() {torrirex.common.SubsceneExtensions.GetPointerPixels(torrirex.common.Subscene.FindContaining(gameObject))};
    }
}
