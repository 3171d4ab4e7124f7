/*
 * Serializable snapshot of a transform's local position, rotation and scale that can be written
 * back to any transform later; CopyTransform copies the same three values between two transforms
 * directly.
 */
using UnityEngine;

[System.Serializable]
public class TransformData
{
    public Vector3 localPosition;
    public Quaternion localRotation;
    public Vector3 localScale;

    public TransformData(Transform t)
    {
        localPosition = t.localPosition;
        localRotation = t.localRotation;
        localScale = t.localScale;
    }

    public void CopyToTransform(Transform to)
    {
        to.localPosition = localPosition;
        to.localRotation = localRotation;
        to.localScale = localScale;
    }

    /// <summary>
    /// Only local values are copied, so the result matches in world space only when both transforms
    /// have the same parent space.
    /// </summary>
    public static void CopyTransform(Transform from, Transform to)
    {
        to.localPosition = from.localPosition;
        to.localRotation = from.localRotation;
        to.localScale = from.localScale;
    }
}
