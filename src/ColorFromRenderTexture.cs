/*
 * Drives a Light's color from the image in a RenderTexture. Pixels are copied into a CPU-side
 * Texture2D and reduced to either the mean color or the center pixel. That color is
 * saturation-adjusted, brightness-remapped through a curve scaled by maxBrightness, and clamped.
 * Start disables the component if the light or the texture is missing. Otherwise Update repeats
 * the sampling every updateInterval seconds while autoUpdate is on. The scratch texture is
 * reallocated when the source size changes and destroyed in OnDestroy.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour that samples colors from a RenderTexture and applies them to a Light component.
/// Supports real-time updates with configurable intervals and color processing.
/// </summary>
public class ColorFromRenderTexture : MonoBehaviour
{
    [Header("Update Settings")]
    [Tooltip("How often to update the light color (in seconds). 0 = every frame")]
    public float updateInterval = 0.1f;
    
    [Tooltip("Whether to update automatically")]
    public bool autoUpdate = true;
    
    [Header("Color Processing")]
    [Tooltip("Saturation multiplier for the sampled color")]
    [Range(0f, 2f)]
    public float saturationMultiplier = 1f;
    
    [Tooltip("Curve to apply to brightness (should map 0-1 to 0-1)")]
    public AnimationCurve brightnessCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    
    [Tooltip("Whether to use the average color or the center pixel")]
    public bool useAverageColor = true;
    
    [Header("Render Texture Settings")]
    [Tooltip("The render texture to sample colors from")]
    public RenderTexture sourceRenderTexture;

    [Header("Light Settings")]
    [Tooltip("The light component to control (if null, will find one on this object)")]
    public Light targetLight;
    
    /// <summary>
    /// Defaults to 0 unless it is set in the Inspector, and at 0 every output color is black.
    /// </summary>
    [Tooltip("Max brightness of output color (min brightness is 0)")]
    [Range(0f, 1f)]
    public float maxBrightness;
    
    [Header("Debug")]
    [SerializeField]
    [Tooltip("Current average color")]
    private Color currentColor;
    
    /// <summary>
    /// Start's initial update does not set this, so the first Update also samples once Time.time
    /// reaches updateInterval.
    /// </summary>
    [SerializeField]
    [Tooltip("Last update time")]
    private float lastUpdateTime;
    
    // Helper texture for reading pixels from render texture
    private Texture2D tempTexture;

    void Start()
    {
        // Find light if not assigned
        if (targetLight == null)
        {
            targetLight = GetComponent<Light>();
        }
        
        if (targetLight == null)
        {
            Debug.LogError("ColorFromRenderTexture: No Light component found on this object!");
            // Disabling stops Update, but the context menu can still call UpdateLightColor
            // directly.
            enabled = false;
            return;
        }

        if (sourceRenderTexture == null)
        {
            Debug.LogError("ColorFromRenderTexture: No source render texture assigned!");
            enabled = false;
            return;
        }

        // Initial color update
        UpdateLightColor();
    }

    void Update()
    {
        if (!autoUpdate || sourceRenderTexture == null || targetLight == null)
            return;

        // Check if it's time to update based on interval
        if (updateInterval <= 0f || Time.time - lastUpdateTime >= updateInterval)
        {
            UpdateLightColor();
            // Time.time is scaled time, so with timeScale 0 the interval never elapses unless
            // updateInterval is 0.
            lastUpdateTime = Time.time;
        }
    }

    [ContextMenu("Update Light Color")]
    public void UpdateLightColor()
    {
        if (sourceRenderTexture == null || targetLight == null)
            return;

        // Reallocated only when the texture is missing or the source size has changed, so
        // steady-state updates reuse one texture.
        if (tempTexture == null || tempTexture.width != sourceRenderTexture.width || tempTexture.height != sourceRenderTexture.height)
        {
            if (tempTexture != null)
                DestroyImmediate(tempTexture);
            tempTexture = new Texture2D(sourceRenderTexture.width, sourceRenderTexture.height, TextureFormat.RGB24, false);
        }

        Color sampledColor = SampleColorFromRenderTexture();
        Color processedColor = ApplyColorProcessing(sampledColor);
        
        targetLight.color = processedColor;
        currentColor = processedColor;
    }

    Color SampleColorFromRenderTexture()
    {
        // Store the currently active render texture
        RenderTexture previousActive = RenderTexture.active;

        // Set our render texture as active
        RenderTexture.active = sourceRenderTexture;

        // Read pixels from the render texture
        tempTexture.ReadPixels(new Rect(0, 0, sourceRenderTexture.width, sourceRenderTexture.height), 0, 0);
        tempTexture.Apply();

        // Restore the previous active render texture
        RenderTexture.active = previousActive;

        Color sampledColor;
        
        if (useAverageColor)
        {
            sampledColor = GetAverageColor(tempTexture);
        }
        else
        {
            // Sample center pixel
            sampledColor = tempTexture.GetPixel(sourceRenderTexture.width / 2, sourceRenderTexture.height / 2);
        }

        return sampledColor;
    }

    Color GetAverageColor(Texture2D texture)
    {
        // Reads every pixel on each update; for example, a 256x256 source yields 65,536 colors to
        // sum.
        Color[] pixels = texture.GetPixels();
        float r = 0, g = 0, b = 0, a = 0;
        
        foreach (Color pixel in pixels)
        {
            r += pixel.r;
            g += pixel.g;
            b += pixel.b;
            a += pixel.a;
        }
        
        int pixelCount = pixels.Length;
        // Plain arithmetic mean of each channel.
        return new Color(r / pixelCount, g / pixelCount, b / pixelCount, a / pixelCount);
    }

    Color ApplyColorProcessing(Color color)
    {
        // Apply saturation adjustment
        if (saturationMultiplier != 1f)
        {
            // Lerps from this luminance gray toward the color with an unclamped factor, so values
            // below 1 desaturate and values above 1 oversaturate. For example, gray 0.5 and red
            // 0.8 with factor 2 give red 1.1 before clamping.
            float gray = color.grayscale;
            color = Color.LerpUnclamped(new Color(gray, gray, gray, color.a), color, saturationMultiplier);
        }


        // Apply brightness curve
        Color.RGBToHSV(color, out float H, out float S, out float V);
        // Only V is remapped: the curve output times maxBrightness becomes the new value. For
        // example, V 0.6 with the identity curve and maxBrightness 0.5 gives 0.3, with hue and
        // saturation kept. HSVToRGB returns alpha 1, so the sampled alpha is lost here.
        color = Color.HSVToRGB(H, S, brightnessCurve.Evaluate(V) * maxBrightness);

        // Forces pure black when the sampled value is zero, whatever the curve returns at 0.
        if(V == 0){
            color = Color.black;
        }

        // Ensure color is within valid range
        color.r = Mathf.Clamp01(color.r);
        color.g = Mathf.Clamp01(color.g);
        color.b = Mathf.Clamp01(color.b);
        color.a = Mathf.Clamp01(color.a);

        return color;
    }

    void OnDestroy()
    {
        // Clean up temporary texture
        if (tempTexture != null)
        {
            DestroyImmediate(tempTexture);
        }
    }

    // Editor validation
    void OnValidate()
    {
        // Clamps negative values to 0, which Update treats as every frame.
        updateInterval = Mathf.Max(0f, updateInterval);
    }
}
