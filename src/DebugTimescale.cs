/*
 * Tab toggles a SetTimescale component between its current timeScale and altTimescale. The first
 * press saves the current value and applies the alternate; the next press restores the saved
 * value.
 */
using UnityEngine;

public class DebugTimescale : MonoBehaviour
{
    public SetTimescale setTimescale;

    private float _savedTimescale;
    private bool _inAltMode = false;
    public float altTimescale = 0.1f;

    private void Awake()
    {
        if (setTimescale == null)
        {
            // Falls back to a SetTimescale on this object; if none is found, Tab presses are
            // ignored.
            setTimescale = GetComponent<SetTimescale>();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (setTimescale == null)
            {
                return;
            }

            if (!_inAltMode)
            {
                _savedTimescale = setTimescale.timeScale;
                setTimescale.timeScale = altTimescale;
                _inAltMode = true;
            }
            else
            {
                setTimescale.timeScale = _savedTimescale;
                _inAltMode = false;
            }
        }
    }
}
