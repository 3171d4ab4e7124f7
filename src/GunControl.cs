/*
 * While Fire1 is held, raises onFire once every fireRate seconds of held time.
 */
using UnityEngine;
using UnityEngine.Events;

public class GunControl : MonoBehaviour
{
    public Transform aimTarget;
    public float fireRate = 0.1f;
    public UnityEvent onFire;
    float _timeSinceLastFire;

    void Update()
    {
        if (Input.GetButton("Fire1"))
        {
            _timeSinceLastFire += Time.deltaTime;
            if (_timeSinceLastFire >= fireRate)
            {
                onFire.Invoke();
                // Subtracting keeps the leftover, so a 0.25 s frame with fireRate 0.1 fires once
                // and carries 0.15 into the next frame.
                _timeSinceLastFire -= fireRate;
            }
        }
    }
}
