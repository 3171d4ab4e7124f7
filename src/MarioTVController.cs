using Plundertools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityHawk;

/// <summary>
/// Drives the Mario screen's hue and background fade over time and links a Turok memory value into
/// Mario's memory.
/// </summary>
public class MarioTVController : MonoBehaviour
{
    public Emulator marioEmulator;
    public Emulator turokEmulator;
    public Material marioMaterial;

    [Header("Animation Settings")]
    [Tooltip("Duration of the hue shift and background alpha animation in seconds")]
    public float animationDuration = 60f;

    private float t = 0f;
    
    void Start()
    {
        turokEmulator.GetComponent<CaptureTexture>().enabled = false;
        turokEmulator.GetComponent<AudioSource>().mute = true;
        
        // The Turok core is paused as soon as it runs, so the watch is set up while it stays
        // hidden and silent until ActivateTurok.
        turokEmulator.OnRunning += () =>
        {
            turokEmulator.Pause();
            turokEmulator.WatchUnsigned(0x2C1585, 1, true, null, (uint value) =>
            {
                // A watched value of 0 maps to 0 and 30 or more maps to 2176; 15 gives 1088.
                // Values above 30 are clamped.
                int intensity = Mathf.RoundToInt(Mathf.Lerp(0, 2176, Mathf.Clamp01(value/30f)));
                // The scaled intensity is written as a 2-byte value, so it must stay within 0 to
                // 65535, which the clamp to 2176 keeps.
                marioEmulator.WriteUnsigned(0x33B21E, (uint)intensity, 2, true, null);
            });
        };

        marioMaterial.SetFloat("_HueShift", 0.0f);
        marioMaterial.SetFloat("_BackgroundAlpha", 1.0f);
    }

    // Update is called once per frame
    void Update()
    {
        t+=Time.deltaTime;
        
        float normalized = Mathf.Clamp01(t / animationDuration);
        
        // Hue shift: 0 → 0.5 linear over animationDuration
        float hueShift = Mathf.Lerp(0f, 0.5f, normalized);
        marioMaterial.SetFloat("_HueShift", hueShift);
        
        // Background alpha: animate using logarithmic transition
        // Low values gain large visual effect quickly, and the rate of change slows over time
        // Using the formula: t' = log(ax + 1) where x is normalized time
        // This ensures the value quickly moves away from 0 (reducing effect) but then slows to a near-linear rate
        // Using a=(e-1) to normalize the logarithmic curve so at x=1, t'=1, ensuring the transition completes in the duration time
        float a = Mathf.Exp(1f) - 1f;
        // With a = e - 1 the curve runs from log(1) = 0 at normalized 0 to log(e) = 1 at
        // normalized 1; at 0.5 it gives about 0.62.
        float logNormalized = Mathf.Log(normalized * a + 1f);
        
        // Background alpha: 0.25 → 0 with logarithmic transition
        float backgroundAlpha = Mathf.Lerp(0.25f, 0f, logNormalized);
        marioMaterial.SetFloat("_BackgroundAlpha", backgroundAlpha);
    }

    /// <summary>
    /// Turns Turok's capture and audio back on, reversing what Start switched off.
    /// </summary>
    public void ActivateTurok()
    {
        turokEmulator.GetComponent<CaptureTexture>().enabled = true;
        turokEmulator.GetComponent<AudioSource>().mute = false;
        turokEmulator.Unpause();
    }
}
