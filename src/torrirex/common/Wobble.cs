/*
 * Tilts the local rotation by smooth noise around the rotation captured in Start. Three Perlin
 * samples taken far apart in y give each axis its own independent drift.
 */
using UnityEngine;

namespace torrirex.common
{
    // smooth wobble
    public class Wobble : MonoBehaviour
    {
        public float speed = 1;
        public float amount = 1;

        Quaternion _initRotation;
        float _time;

        void Start()
        {
            _initRotation = transform.localRotation;
            _time = 0f;
        }

        void Update()
        {
            _time += Time.deltaTime;

            // PerlinNoise stays roughly within 0 to 1, and subtracting 0.5 centres it on zero;
            // e.g. amount 10 gives roughly ±5° per axis.
            var x = new Vector3(
                Mathf.PerlinNoise(_time * speed, 0f),
                Mathf.PerlinNoise(_time * speed, 1_000f),
                Mathf.PerlinNoise(_time * speed, 2_000f)
            ) - (.5f * Vector3.one);

            transform.localRotation = _initRotation * Quaternion.Euler(amount * x);
        }
    }
}
