/*
 * Makes an Animator advance in bursts at a fixed rate. The Animator is paused in every LateUpdate,
 * and on a frame where a whole interval has built up, Update sets its speed so that this single
 * frame covers the interval.
 */
using UnityEngine;

namespace torrirex.common
{
    public class LimitAnimatorFramerate : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        public float fps;

        private float _timePassed;
        private float _frameLength;

        private void Start()
        {
            if (!_animator)
            {
                _animator = GetComponent<Animator>();
            }
            _animator.speed = 0f;
        }

        private void Update()
        {
            _timePassed += Time.deltaTime;

            // With fps at zero, frameTime is infinite and the animator never advances.
            var frameTime = 1f / fps;

            if (_timePassed >= frameTime)
            {
                _timePassed -= frameTime;
                // Example: fps 10 at 60 Hz gives speed 0.1 / 0.0167 ≈ 6, so this one frame moves
                // the animation 0.1 s.
                _animator.speed = frameTime / Time.deltaTime;
            }
        }

        private void LateUpdate()
        {
            _animator.speed = 0f;
        }
    }
}
