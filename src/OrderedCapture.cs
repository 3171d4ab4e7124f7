/*
 * Each frame, also in edit mode, calls Capture on every listed CaptureTexture in list order,
 * skipping those disabled or inactive.
 */
using System.Collections.Generic;
using UnityEngine;

// See https://forum.unity.com/threads/is-there-a-way-to-change-the-order-of-custom-blit-passes.1376169/
[ExecuteInEditMode]
public class OrderedCapture : MonoBehaviour
{
    public List<Plundertools.CaptureTexture> captures;

    // Update is called once per frame
    void Update()
    {
        foreach(var capture in captures) if(capture.enabled && capture.gameObject.activeInHierarchy) capture.Capture();
    }
}
