/*
 * Spins the transform about an axis, or around a pivot's position, in stepped increments counted
 * by MotionFpsThrottle. Speed is in degrees per second. An optional random start angle is picked
 * on enable from whole multiples of one step's increment.
 */
using UnityEngine;

namespace torrirex.common
{
    public class Rotate : MonoBehaviour
    {
        public float speed = 1;
        public Vector3 direction = Vector3.up;
        public bool initialRandom;
        public Transform pivotTransform;
        public Space space = Space.Self;
        public float fps = 12;

        public bool runInLateUpdate;

        private float _lastUpdateTime;

        private void OnEnable()
        {
            if (initialRandom)
            {
                float increment = speed / fps;
                // Example: speed 30, fps 12 gives 2.5° per step and 144 possible start angles.
                int steps = Mathf.FloorToInt(360f / increment);
                int initial = UnityEngine.Random.Range(0, steps);
                transform.Rotate(direction.normalized * initial * increment, space);
            }
        }

        private void Update()
        {
            if (!runInLateUpdate) _Update();
        }

        private void LateUpdate()
        {
            if (runInLateUpdate) _Update();
        }

        private void _Update()
        {
            if (!MotionFpsThrottle.TryConsumeDiscreteFrames(ref _lastUpdateTime, fps, out var frameSteps))
                return;

            var frameTime = 1f / fps;
            // Multiplying by frameSteps keeps the average speed when several frames have passed
            // since the last tick.
            var angleThisFrame = speed * frameTime * frameSteps;
            if (pivotTransform != null)
            {
                if (space == Space.Self)
                    Debug.LogError("Rotate: pivotTransform is not supported for Space.Self");
                // RotateAround always works in world space, so the space field has no effect here.
                // Space.Self logs an error but still rotates.
                transform.RotateAround(pivotTransform.position, direction.normalized, angleThisFrame);
            }
            else
            {
                transform.Rotate(direction.normalized * angleThisFrame, space);
            }
        }
    }
}
