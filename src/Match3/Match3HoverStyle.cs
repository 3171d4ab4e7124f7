using QuickOutline;
using UnityEngine;

namespace Match3 {
    /// <summary>
    /// A hover look for a piece: scale, outline tint and width, and an optional yoyo scale pulse.
    /// See <see cref="Match3HoverBuiltIns"/> for the presets.
    /// </summary>
    public class Match3HoverStyle {
        public float scaleMul = 1f;
        public Color outlineTintColor = Color.white;
        /// <summary>How much of the gem's own outline colour is blended into the tint, 0–1.</summary>
        public float outlineGemBlend;
        public float outlineWidth = 1f;
        public Outline.Mode outlineMode = Outline.Mode.OutlineAll;
        public bool useYoyoPulse;
        public float yoyoPeakMul = 1f;
        public float yoyoHalfPeriod = 0.5f;
    }
}
