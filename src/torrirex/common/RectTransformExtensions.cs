/*
 * Extension methods that wrap RectTransformUtility. They turn a screen point into a
 * RectTransform's local coordinates, or into coordinates from 0 to 1 across its rect.
 */
using UnityEngine;

namespace torrirex.common
{
    static class RectTransformExtensions
    {
        public static bool ScreenPointToLocalPointInRectangle(this RectTransform rectTransform, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, camera, out localPoint);
        }

        public static bool ScreenPointToNormalizedPoint(this RectTransform rectTransform, Vector2 screenPoint,
            Camera camera, out Vector2 normalizedPoint)
        {
            var res = RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, camera,
                out var localPoint);
            var rect = rectTransform.rect;
            // Example: rect x -50, width 100, local x 0 gives 0.5. The point is filled in even
            // when the conversion returns false, so callers should check the result.
            normalizedPoint =
                new Vector3((localPoint.x - rect.x) / rect.width, (localPoint.y - rect.y) / rect.height);
            return res;
        }
    }
}
