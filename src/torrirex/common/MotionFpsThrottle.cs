using UnityEngine;

namespace torrirex.common
{
    public static class MotionFpsThrottle
    {
        /// <summary>
        ///     Returns true once at least one whole frame at <paramref name="fps" /> has passed since
        ///     <paramref name="lastUpdateTime" />; advances it by the whole frames consumed, counted in <paramref name="frameSteps" />.
        /// </summary>
        public static bool TryConsumeDiscreteFrames(ref float lastUpdateTime, float fps, out int frameSteps)
        {
            frameSteps = 0;
            // An fps at or near zero never ticks.
            if (fps <= 1e-5f) return false;

            var interval = 1f / fps;
            var timePassed = Time.time - lastUpdateTime;

            if (timePassed < interval)
                return false;

            // Only whole frames are consumed. At fps 12 with 0.2 s elapsed, two steps are taken
            // and about 0.033 s carries over.
            frameSteps = Mathf.Max(1, Mathf.FloorToInt(timePassed / interval));

            var span = frameSteps * interval;
            lastUpdateTime = lastUpdateTime + span;

            return true;
        }
    }
}
