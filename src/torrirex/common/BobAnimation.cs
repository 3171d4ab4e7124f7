/*
 * Moves the object's Y coordinate up and down on a sine wave around the height it had when the
 * component was enabled, in local or world space. The wave does not advance smoothly:
 * MotionFpsThrottle counts whole frames at the configured rate, and the phase jumps by that many
 * frames at once, so the motion looks stepped. Tick runs from Update or from LateUpdate, chosen by
 * a flag. StopBobbing freezes the motion at the rest height until the component is enabled again.
 */
using UnityEngine;

namespace torrirex.common
{
    public class BobAnimation : MonoBehaviour
    {
        [SerializeField] private float bobAmplitude = 0.12f;
        [SerializeField] private float bobPeriod = 2.2f;
        [SerializeField] private float fps = 12f;
        [Tooltip("Self = vary localPosition.y; World = vary position.y (X/Z follow transform each tick).")]
        [SerializeField] private Space space = Space.Self;
        [SerializeField] private bool runInLateUpdate;

        private float _lastUpdateTime;
        private float _phase;
        /// <summary>
        /// Only the y component of this vector is used; X and Z are read fresh from the transform
        /// on every write.
        /// </summary>
        private Vector3 _restYCarrier;
        private bool _stopped;

        private void OnEnable()
        {
            _stopped = false;
            CaptureRest();
            _phase = 0f;
            _lastUpdateTime = Time.time;
        }

        private void Update()
        {
            if (!runInLateUpdate) Tick();
        }

        private void LateUpdate()
        {
            if (runInLateUpdate) Tick();
        }

        public void StopBobbing()
        {
            _stopped = true;
            ApplyRest();
        }

        private void CaptureRest()
        {
            // The rest height is stored in the space selected at enable time, and ApplyRest and
            // Tick assume the same space.
            _restYCarrier = space == Space.Self ? transform.localPosition : transform.position;
        }

        private void ApplyRest()
        {
            if (space == Space.Self)
            {
                var p = transform.localPosition;
                transform.localPosition = new Vector3(p.x, _restYCarrier.y, p.z);
            }
            else
            {
                var p = transform.position;
                transform.position = new Vector3(p.x, _restYCarrier.y, p.z);
            }
        }

        private void Tick()
        {
            if (_stopped || bobPeriod <= 1e-5f) return;

            if (!MotionFpsThrottle.TryConsumeDiscreteFrames(ref _lastUpdateTime, fps, out var frameSteps))
                return;

            var angularStep = (2f * Mathf.PI) / bobPeriod;
            // Phase advances by the whole frames consumed, so missed frames are caught up; e.g.
            // period 2.2, fps 12, 3 steps gives 2π/2.2 × 3/12 ≈ 0.714 rad.
            _phase += angularStep * (frameSteps / fps);
            var off = bobAmplitude * Mathf.Sin(_phase);

            if (space == Space.Self)
            {
                var p = transform.localPosition;
                transform.localPosition =
                    new Vector3(p.x, _restYCarrier.y + off, p.z);
            }
            else
            {
                var p = transform.position;
                transform.position =
                    new Vector3(p.x, _restYCarrier.y + off, p.z);
            }
        }
    }
}
