using UnityEngine;

namespace Match3 {
    /// <summary>
    /// Outline tints are semi-transparent, about 0.34 alpha, so the gem colour still shows through
    /// the outline.
    /// </summary>
    public static class Match3GemPalette {
        /// <summary>
        /// Maps <see cref="Match3Piece.pieceType"/> indices (0–3) to red / blue / green / amber outline colors;
        /// any other index gets a faint white.
        /// </summary>
        public static Color OutlineColorForPieceType(int pieceType) {
            // Index order has to follow the order of the prefab types in the grid, because
            // pieceType is the prefab index.
            return pieceType switch {
                0 => new Color(1f, 0.42f, 0.42f, 0.34f),
                1 => new Color(0.42f, 0.62f, 1f, 0.34f),
                2 => new Color(0.48f, 0.95f, 0.52f, 0.34f),
                3 => new Color(1f, 0.72f, 0.38f, 0.34f),
                _ => new Color(1f, 1f, 1f, 0.28f),
            };
        }
    }
}
