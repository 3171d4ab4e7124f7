/*
 * Flips the local rotation between +angle and -angle about Z every interval seconds while
 * isAnimating is set. Both angles are applied on top of the rotation captured in Awake. While not
 * animating, it forces that captured rotation every frame and resets the timer and side.
 */
using UnityEngine;

namespace torrirex.common
{
    public class StepWobble : MonoBehaviour
    {
        public bool isAnimating; // False is more useful for inspector sync of child transforms
        public float angle = 5f;
        public float interval = .2f;

        private float _timer;
        private bool _side;
        /// <summary>
        /// Captured once in Awake, so any later change to the base rotation made by other code is
        /// overwritten by the reset and the flips.
        /// </summary>
        private Quaternion _initialRotation;

        private void Awake()
        {
            _initialRotation = transform.localRotation;
        }

        private void OnEnable()
        {
            ResetRotation();
        }

        private void Update()
        {
            if (!isAnimating)
            {
                ResetRotation();
                return;
            }

            _timer += Time.deltaTime;
            if (_timer >= interval)
            {
                // The modulo keeps the leftover time so flips stay evenly spaced; even after a
                // long frame, at most one flip happens per Update.
                _timer %= interval;
                _side = !_side;
                ApplyRotation();
            }
        }

        private void ApplyRotation()
        {
            var a = _side ? angle : -angle;
            transform.localRotation = _initialRotation * Quaternion.Euler(0f, 0f, a);
        }

        private void ResetRotation()
        {
            if (transform.localRotation != _initialRotation)
            {
                transform.localRotation = _initialRotation;
            }
            _timer = 0f;
            _side = false;
        }

        public void StartAnimating()
        {
            isAnimating = true;
            // _side is false after any reset, so the next Update flips to +angle.
            _timer = interval; // Make it flip immediately
        }

        public void StopAnimating()
        {
            isAnimating = false;
            ResetRotation();
        }
    }
}
