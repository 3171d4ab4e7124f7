using UnityEngine;

/// <summary>
/// Applies timeScale to Time.timeScale every frame, so edits to the field (or DebugTimescale's
/// toggle) take effect live.
/// </summary>
public class SetTimescale : MonoBehaviour
{
    public float timeScale = 1f;

    private void Update()
    {
        Time.timeScale = timeScale;
    }
}
