/*
 * Shows a shared integer score as text, hiding the label while the score is zero. Each digit gets
 * a hue from its value and per-corner shading. OnEnable hooks both the variable's change event and
 * TextMeshPro's pre-render callback, where vertex colours are rewritten whenever the mesh is
 * built; OnDisable removes both. A change to a non-zero value also plays a scale punch.
 */
using DG.Tweening;
using UnityAtoms.BaseAtoms;
using TMPro;
using UnityEngine;

/// <summary>
/// Score readout with per-glyph vertex colours (hue from digit). Bounces when the score changes to a non-zero value.
/// </summary>

[RequireComponent(typeof(TextMeshProUGUI))]
public class ScoreUI : MonoBehaviour
{
    [Header("Corner brightness multipliers (TMP verts: BL, TL, TR, BR)")]
    [SerializeField] private float cornerBrightnessBottomLeft = 0.5f;
    [SerializeField] private float cornerBrightnessTopLeft = 1f;
    [SerializeField] private float cornerBrightnessTopRight = 1f;
    [SerializeField] private float cornerBrightnessBottomRight = 0.5f;

    [Header("Generated glyph colour")]
    [SerializeField, Range(0f, 1f)] private float saturation = 0.95f;
    [SerializeField, Range(0f, 1f)] private float brightness = 1f;

    [SerializeField] private IntVariable score;

    [Header("Bounce on score")]
    [SerializeField] private float punchScale = 0.35f;
    [SerializeField] private float punchDuration = 0.25f;

    private TextMeshProUGUI _label;
    private int _currentScore;
    private Tween _punchTween;
    private Vector3 _baseScale;

    private void Awake()
    {
        _label = GetComponent<TextMeshProUGUI>();
        // Captured once so every punch returns to the authored scale.
        _baseScale = transform.localScale;
    }

    private void OnEnable()
    {
        _label.OnPreRenderText += ApplyGlyphVertexColors;
        score.Changed.Register(OnScoreChanged);
        // Syncs at once so the label is right without waiting for a change event.
        RefreshInternal();
    }

    private void OnDisable()
    {
        _label.OnPreRenderText -= ApplyGlyphVertexColors;
        score.Changed.Unregister(OnScoreChanged);
    }

    private void OnScoreChanged(int value)
    {
        _currentScore = value;
        RefreshInternal();
        if (value != 0)
            Punch();
    }

    public void RefreshDisplay() => RefreshInternal();

    private void RefreshInternal()
    {
        _currentScore = score.Value;
        // Zero disables the label entirely instead of showing 0.
        bool wasVisible = _currentScore != 0;
        _label.enabled = wasVisible;
        if (!wasVisible) return;
        _label.SetText(_currentScore.ToString());
        // Rebuilds the text mesh now rather than waiting for the next layout pass.
        _label.ForceMeshUpdate();
    }

    private static float Hue01FromDigitChar(char ch)
    {
        if (ch < '0' || ch > '9') return 0f;
        // '0' gives hue 0, '7' gives 0.7 and '9' gives 0.9; dividing by 10 keeps '9' from landing
        // on hue 1, which is the same red as '0'. Non-digits fall back to hue 0.
        return (ch - '0') / 10f;
    }

    private void ApplyGlyphVertexColors(TMP_TextInfo info)
    {
        if (info.characterCount == 0) return;

        for (int i = 0; i < info.characterCount; i++)
        {
            TMP_CharacterInfo ch = info.characterInfo[i];
            // Invisible characters such as spaces have no quad to recolour.
            if (!ch.isVisible) continue;

            int mi = ch.materialReferenceIndex;
            int vi = ch.vertexIndex;
            // The colour array is written in place, so the changes reach the mesh TextMeshPro is
            // about to render.
            var colors = info.meshInfo[mi].colors32;

            Color glyph = Color.HSVToRGB(Hue01FromDigitChar(ch.character), saturation, brightness);

            colors[vi] = MulRgb(glyph, cornerBrightnessBottomLeft);
            colors[vi + 1] = MulRgb(glyph, cornerBrightnessTopLeft);
            colors[vi + 2] = MulRgb(glyph, cornerBrightnessTopRight);
            colors[vi + 3] = MulRgb(glyph, cornerBrightnessBottomRight);
        }
    }

    private static Color MulRgb(Color c, float mul)
    {
        mul = Mathf.Max(0f, mul);
        // Only RGB is scaled and alpha is kept; negative multipliers become black, and values
        // above 1 are clamped when stored as Color32.
        return new Color(c.r * mul, c.g * mul, c.b * mul, c.a);
    }

    private void Punch()
    {
        // Completing the old punch runs its OnComplete and resets the scale, so rapid score
        // changes do not stack the enlargement.
        _punchTween?.Kill(complete: true);
        transform.localScale = _baseScale;
        // Adds up to punchScale to each scale axis with a single vibration, then restores the
        // captured scale.
        _punchTween = transform
            .DOPunchScale(Vector3.one * punchScale, punchDuration, 1, 0.5f)
            .OnComplete(() => transform.localScale = _baseScale);
    }
}
