/*
 * Turns a falling object into a one-shot snake detector. Awake makes every child collider a
 * trigger, locks rotation and schedules the object's destruction. Each physics step, and on
 * trigger entry, the code looks for a snake bone capsule among the colliders it touches and sends
 * the first one found to the game director. The `_spent` flag latches after that single
 * notification and stops both detection paths.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Falling sword: all of its colliders are triggers. Each physics step a slightly inflated
/// box overlap looks for an intersecting snake bone capsule and notifies the game director.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class FallingSword : MonoBehaviour
{
    /// <summary>
    /// Awake passes this value to Destroy, so the instance is removed after this many seconds
    /// whether or not it hits anything.
    /// </summary>
    [Tooltip("Seconds until this instance is destroyed (memory — swords fall through the world).")]
    [SerializeField, Min(0.5f)] private float destroyAfterSeconds = 6f;

    /// <summary>
    /// Multiplies the half extents. At 1.08, each axis of the overlap box is 8% larger than the
    /// BoxCollider.
    /// </summary>
    [Tooltip("Slight inflation of the overlap box so grazing capsule hits register.")]
    [SerializeField, Min(1f)] private float overlapInflate = 1.08f;

    /// <summary>
    /// Set only once the director has accepted a hit. After that, FixedUpdate and OnTriggerEnter
    /// return at once.
    /// </summary>
    private bool _spent;
    private BoxCollider _box;
    /// <summary>
    /// OverlapBoxNonAlloc reports at most 32 colliders per step into this reused buffer.
    /// </summary>
    private readonly Collider[] _overlapBuf = new Collider[32];

    /// <summary>
    /// With every collider a trigger, the sword never pushes the snake physically. Freezing all
    /// rotation axes and zeroing angular velocity keeps the overlap box's orientation fixed while
    /// it falls.
    /// </summary>
    private void Awake()
    {
        foreach (var col in GetComponentsInChildren<Collider>())
            col.isTrigger = true;

        // Without a BoxCollider here, FixedUpdate returns early and only OnTriggerEnter can detect
        // hits.
        _box = GetComponent<BoxCollider>();
        if (TryGetComponent<Rigidbody>(out var rb))
        {
            rb.constraints |= RigidbodyConstraints.FreezeRotationX
                            | RigidbodyConstraints.FreezeRotationY
                            | RigidbodyConstraints.FreezeRotationZ;
            rb.angularVelocity = Vector3.zero;
        }

        Destroy(gameObject, destroyAfterSeconds);
    }

    private void FixedUpdate()
    {
        if (_spent) return;
        if (_box == null || !_box.enabled) return;

        var scale = transform.lossyScale;
        // Example: box size (1, 2, 0.2) at unit scale gives half extents (0.5, 1, 0.1), and the
        // 1.08 inflation makes them (0.54, 1.08, 0.108). Abs keeps mirrored scales positive.
        var halfX = Mathf.Abs(_box.size.x * scale.x * 0.5f);
        var halfY = Mathf.Abs(_box.size.y * scale.y * 0.5f);
        var halfZ = Mathf.Abs(_box.size.z * scale.z * 0.5f);
        var halfExtents = new Vector3(halfX, halfY, halfZ) * overlapInflate;
        var centerWorld = transform.TransformPoint(_box.center);
        var rot = transform.rotation;

        // Ignoring triggers drops this sword's own trigger colliders from the results. The snake
        // capsules are built as non-triggers, so they are still reported.
        var n = Physics.OverlapBoxNonAlloc(
            centerWorld, halfExtents, _overlapBuf, rot,
            Physics.AllLayers, QueryTriggerInteraction.Ignore);

        for (var i = 0; i < n; i++)
        {
            var oc = _overlapBuf[i];
            if (oc == null || ReferenceEquals(oc, _box)) continue;
            // Skips any collider under the same root transform as the sword.
            if (oc.transform.root == transform.root) continue;

            // The hit point is the part of the touched collider nearest to the box centre.
            var worldHit = SafeClosestPointOnCollider(oc, centerWorld);
            // Stops at the first collider that resolves to a snake bone.
            if (TryResolveBone(oc, worldHit))
                return;
        }
    }

    /// <summary>
    /// This path measures the hit point from the sword's pivot rather than from the box centre.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (_spent || other == null) return;
        if (other.transform.root == transform.root) return;
        TryResolveBone(other, SafeClosestPointOnCollider(other, transform.position));
    }

    /// <summary>Checks kinematic snakes first, then physics-driven snakes.</summary>
    private bool TryResolveBone(Collider oc, Vector3 worldHit)
    {
        if (_spent || oc == null) return false;

        var kinematic = oc.GetComponentInParent<SnakeController>();
        if (kinematic != null && kinematic.IsSnakeBoneCapsule(oc))
        {
            TryNotify(worldHit, kinematic, null);
            return true;
        }

        var physics = oc.GetComponentInParent<SnakePhysicsController>();
        if (physics != null && physics.IsSnakeBoneCapsule(oc))
        {
            TryNotify(worldHit, null, physics);
            return true;
        }

        return false;
    }

    /// <summary>
    /// If no director exists, the method logs a warning and leaves `_spent` false, so the warning
    /// repeats on every step that still overlaps.
    /// </summary>
    private void TryNotify(Vector3 worldHit, SnakeController kinematicSnake, SnakePhysicsController physicsSnake)
    {
        if (_spent) return;
        var director = SnakeGameOverDirector.Instance;
        if (director == null)
        {
            Debug.LogWarning("FallingSword: No SnakeGameOverDirector in scene.", this);
            return;
        }

        // Latching before the notify call means any detection arriving while the director handles
        // this hit is ignored.
        _spent = true;
        director.NotifySwordHit(worldHit, kinematicSnake, physicsSnake);
    }

    /// <summary>
    /// MeshCollider.ClosestPoint on a non-convex mesh without a preceding Raycast can throw
    /// "queryHit.faceIndex != 0xFFFFFFFF && faceIndex < nbTris". Bounds.Closest is safe fallback.
    /// </summary>
    private static Vector3 SafeClosestPointOnCollider(Collider c, Vector3 position)
    {
        // With a null collider, the probe position itself is returned as the hit point.
        if (c == null) return position;
        switch (c)
        {
            case BoxCollider:
            case SphereCollider:
            case CapsuleCollider:
                return c.ClosestPoint(position);
            case MeshCollider mc when mc.convex:
                return c.ClosestPoint(position);
            default:
                // Non-convex meshes and other collider types use the nearest point on the
                // axis-aligned bounds. A point that lies inside those bounds is returned
                // unchanged.
                return c.bounds.ClosestPoint(position);
        }
    }
}
