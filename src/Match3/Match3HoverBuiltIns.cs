/*
 * Defines two shared Match3HoverStyle presets: a static highlight and a swap-attempt style with a
 * larger scale, wider outline and pulse.
 */
using QuickOutline;
using UnityEngine;

namespace Match3 {
    public static class Match3HoverBuiltIns {
        public static readonly Match3HoverStyle Highlight = new Match3HoverStyle {
            scaleMul = 1.042f,
            outlineTintColor = new Color(1f, 0.92f, 0.82f, 0.38f),
            outlineGemBlend = 0.4f,
            outlineWidth = 1.28f,
            outlineMode = Outline.Mode.OutlineAll,
            useYoyoPulse = false,
            yoyoPeakMul = 1f,
            yoyoHalfPeriod = 0.45f
        };

        /// <summary>
        /// Turns the yoyo pulse on with a 1.024 peak and a shorter 0.36 half period, using a
        /// greener, more opaque tint.
        /// </summary>
        public static readonly Match3HoverStyle SwapAttempt = new Match3HoverStyle {
            scaleMul = 1.048f,
            outlineTintColor = new Color(0.32f, 0.92f, 0.72f, 0.48f),
            outlineGemBlend = 0.45f,
            outlineWidth = 1.55f,
            outlineMode = Outline.Mode.OutlineAll,
            useYoyoPulse = true,
            yoyoPeakMul = 1.024f,
            yoyoHalfPeriod = 0.36f
        };
    }
}
