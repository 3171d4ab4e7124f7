/*
 * Snaps the camera each LateUpdate to a grid of one screen pixel in world units, so the view moves
 * in whole pixels.
 */
using UnityEngine;

public class QuantizeCamera : MonoBehaviour
{
    private Camera cam;

    void Start() 
    {
        cam = GetComponent<Camera>();
    }

    void LateUpdate()
    {
        if (cam == null) return;

        // Calculate world units per physical device pixel (1/4 of a game pixel)
        float quarterPixelSize = (2f * cam.orthographicSize) / Screen.height;

        Vector3 pos = transform.position;
        // Example: orthographicSize 5 and height 1000 give a step of 0.01, so x 1.234 becomes
        // 1.23.
        float snappedX = Mathf.Round(pos.x / quarterPixelSize) * quarterPixelSize;
        float snappedY = Mathf.Round(pos.y / quarterPixelSize) * quarterPixelSize;

        transform.position = new Vector3(snappedX, snappedY, pos.z);
    }
}
