/*
 * Moves a bone chain as a snake on a horizontal floor plane. On enable, the code finds a
 * single-child chain under the armature, reparents the body bones to the armature and snaps every
 * bone to the floor height. It then rebuilds capsules, rigidbodies and hinge joints on each bone.
 * Bone 0, the head, is kinematic, and each physics step moves it toward the pointer's floor hit,
 * limited by speed and a capsule sweep. The dynamic body bones follow through their joints.
 * Movement runs only while ForestSnakeSessionState.GameplayActive is true and the freeze flag is
 * off. Rest-pose snapshots and bone queries serve round resets and sword hits.
 */
using torrirex.common;
using UnityEngine;

public class SnakePhysicsController : MonoBehaviour
{
    /// <summary>
    /// OnEnable falls back to Camera.main when this is unassigned.
    /// </summary>
    [SerializeField] private Camera targetCamera;

    [Tooltip(
        "When the gameplay camera renders into a RenderTexture on a RawImage, assign the owning Subscene so mouse coords match the scaled UI quad.")]
    [SerializeField] private Subscene microsceneForMouse;

    [Tooltip("Floor transform (parallel to XZ). Y is locked to this.")]
    [SerializeField] private Transform floor;
    /// <summary>
    /// The bone search starts at this transform's first child. Body bones are also reparented here
    /// on enable.
    /// </summary>
    [SerializeField] private Transform armature;

    [Tooltip("Reverses chain order — swap which tip is the mouse-driven head.")]
    [SerializeField] private bool reverseBoneChain;

    /// <summary>
    /// Units per second. At 10 with a 0.02 s fixed step, the head moves at most 0.2 units per step.
    /// </summary>
    [SerializeField] private float moveSpeed = 10f;

    [Header("Physics")]
    [Tooltip("Linear drag on body bones. Higher = less oscillation but more sluggish tail.")]
    [SerializeField] private float linearDrag = 8f;
    [SerializeField] private float angularDrag = 8f;

    [Tooltip(
        "Layers the head capsule is clamped against (kinematic head bypasses PhysX, " +
        "so walls need manual clamping). Set to your wall/environment layer. " +
        "Leave 0 to skip head clamping entirely during testing.")]
    [SerializeField] private LayerMask obstacleLayers = 0;
    /// <summary>
    /// Distance the head stops short of an obstacle. A hit at 0.5 with a skin of 0.02 stops the
    /// head at 0.48.
    /// </summary>
    [SerializeField, Min(0f)] private float collisionSkin = 0.02f;

    [Header("Bone capsules (runtime)")]
    [SerializeField, Min(0.01f)] private float boneCapsuleRadius = 0.22f;
    [SerializeField, Min(0.01f)] private float boneCapsuleHeight = 1.25f;

    [Tooltip("Last bone in the chain (tail tip).")]
    [SerializeField, Min(0.01f)] private float tailCapsuleRadius = 0.18f;
    [SerializeField, Min(0.01f)] private float tailCapsuleHeight = 0.5f;

    /// <summary>
    /// Index 0 is the head. OnEnable fills the array only while it is still empty.
    /// </summary>
    private Transform[] _bones = System.Array.Empty<Transform>();
    /// <summary>
    /// Runs parallel to `_bones`. An entry stays null where its bone is missing.
    /// </summary>
    private Rigidbody[] _rigidbodies = System.Array.Empty<Rigidbody>();
    /// <summary>
    /// CapsuleCastNonAlloc reports at most 16 obstacle hits per step into this buffer.
    /// </summary>
    private readonly RaycastHit[] _castHits = new RaycastHit[16];
    /// <summary>
    /// Cached at the end of OnEnable and used for the head sweep and head-hit checks.
    /// </summary>
    private CapsuleCollider _headCap;

    /// <summary>Game-over: head and body stop.</summary>
    private bool _movementFrozen;

    /// <summary>Captured by <see cref="CaptureRestPose"/> for round reset.</summary>
    private Vector3[] _restWorldPos;
    /// <summary>
    /// Runs parallel to `_restWorldPos`, one entry per bone.
    /// </summary>
    private Quaternion[] _restWorldRot;

    public bool IsMovementFrozen => _movementFrozen;

    /// <summary>
    /// Freezing zeroes all velocities and makes every bone kinematic, so the joints stop dragging
    /// the body. Unfreezing restores the head-only kinematic setup that SetupRigidbodies creates.
    /// </summary>
    public void SetMovementFrozen(bool frozen)
    {
        _movementFrozen = frozen;
        // Before OnEnable the rigidbody array is empty, so only the flag changes.
        if (_rigidbodies == null) return;

        if (frozen)
        {
            for (var i = 0; i < _rigidbodies.Length; i++)
            {
                if (!_rigidbodies[i]) continue;
                _rigidbodies[i].linearVelocity = Vector3.zero;
                _rigidbodies[i].angularVelocity = Vector3.zero;
                _rigidbodies[i].isKinematic = true;
            }
        }
        else
        {
            for (var i = 0; i < _rigidbodies.Length; i++)
            {
                if (!_rigidbodies[i]) continue;
                _rigidbodies[i].linearVelocity = Vector3.zero;
                _rigidbodies[i].angularVelocity = Vector3.zero;
                _rigidbodies[i].isKinematic = i == 0;
            }
        }
    }

    /// <summary>World-space bone transforms (head first in <see cref="_bones"/>). Snapshot after armature resolve.</summary>
    public void CaptureRestPose()
    {
        // A missing bone leaves default (zero) entries in both snapshot arrays.
        var n = _bones.Length;
        if (n == 0) return;
        _restWorldPos = new Vector3[n];
        _restWorldRot = new Quaternion[n];
        for (var i = 0; i < n; i++)
        {
            if (!_bones[i]) continue;
            _restWorldPos[i] = _bones[i].position;
            _restWorldRot[i] = _bones[i].rotation;
        }
    }

    /// <summary>Call after round hides the snake so the next round matches the captured layout.</summary>
    public void RestoreRestPose()
    {
        // Restores only when the snapshot length matches the current chain.
        if (_bones.Length == 0 || _restWorldPos == null || _restWorldRot == null) return;
        if (_restWorldPos.Length != _bones.Length || _restWorldRot.Length != _bones.Length) return;
        if (_rigidbodies == null) return;

        for (var i = 0; i < _bones.Length; i++)
        {
            if (!_bones[i] || !_rigidbodies[i]) continue;
            _bones[i].SetPositionAndRotation(_restWorldPos[i], _restWorldRot[i]);
            _rigidbodies[i].linearVelocity = Vector3.zero;
            _rigidbodies[i].angularVelocity = Vector3.zero;
            _rigidbodies[i].isKinematic = i == 0;
        }

        // Pushes the moved transforms into the physics scene at once, so the next queries and
        // steps start from the restored layout.
        Physics.SyncTransforms();
    }

    /// <summary>
    /// Needs `floor`. OnEnable disables the component without one, and FixedUpdate checks it first.
    /// </summary>
    private float PlaneY => floor.position.y;

    private static Vector3 FlatY(Vector3 v, float y) => new(v.x, y, v.z);

    /// <summary>Ortho pick can land outside the render viewport (black bars, etc.).</summary>
    private static Vector2 ClampPointerPixelsToCameraRect(Camera cam, Vector2 pixels)
    {
        if (cam == null) return pixels;
        var r = cam.pixelRect;
        // The upper bound is the last whole pixel: a rect spanning 0 to 1920 clamps x into [0,
        // 1919]. Mathf.Max keeps the range from inverting when the rect is under one pixel wide.
        pixels.x = Mathf.Clamp(pixels.x, r.xMin, Mathf.Max(r.xMin, r.xMax - 1f));
        pixels.y = Mathf.Clamp(pixels.y, r.yMin, Mathf.Max(r.yMin, r.yMax - 1f));
        return pixels;
    }

    private static bool FloorPlaneRaycast(Camera cam, Plane plane, Vector2 screenPx, out Ray ray, out float enter)
    {
        ray = cam.ScreenPointToRay(screenPx);
        // Besides a miss, a hit distance of 1e-5 or less also counts as no hit.
        return plane.Raycast(ray, out enter) && enter > 1e-5f;
    }

    /// <summary>
    /// Floor-plane hit at the pointer. If the ray misses the plane (common at screen edges / corners with slanted geometry),
    /// finds the nearest floor hit under the pointer column or along the bottom edge, then as a last resort
    /// returns a far point along the camera's horizontal forward.
    /// </summary>
    private static Vector3 MouseWorldOnFloorPlane(Camera cam, Plane plane, float planeY, Vector2 pointerPxClamped)
    {
        if (FloorPlaneRaycast(cam, plane, pointerPxClamped, out var ray, out var enter))
            return FlatY(ray.GetPoint(enter), planeY);

        var r = cam.pixelRect;
        var sx = Mathf.Clamp(pointerPxClamped.x, r.xMin, Mathf.Max(r.xMin, r.xMax - 1f));
        var sy = Mathf.Clamp(pointerPxClamped.y, r.yMin, Mathf.Max(r.yMin, r.yMax - 1f));

        // Bottom/top edge often misses slanted geometry while the upper field still hits the floor; find any floor hit in that column.
        if (FloorPlaneRaycast(cam, plane, new Vector2(sx, r.yMin), out var rM, out var eM))
        {
            float lo = r.yMin, hi = sy;
            if (FloorPlaneRaycast(cam, plane, new Vector2(sx, hi), out var rHi, out var eHi))
                return FlatY(rHi.GetPoint(eHi), planeY);

            // Bisection keeps `lo` on a hitting row and `hi` on a missing one until they are
            // within half a pixel. With `lo` = 0 and `hi` = 600, it takes about 11 casts, and the
            // result is the hitting row nearest the pointer.
            while (hi - lo > 0.5f)
            {
                var mid = (lo + hi) * 0.5f;
                // Stops if float precision can no longer move the midpoint.
                if (mid <= lo || mid >= hi) break;
                if (FloorPlaneRaycast(cam, plane, new Vector2(sx, mid), out _, out _))
                    lo = mid;
                else
                    hi = mid;
            }

            // `lo` starts at the bottom row, which hit, and changes only on a hit.
            FloorPlaneRaycast(cam, plane, new Vector2(sx, lo), out var rLo, out var eLo);
            return FlatY(rLo.GetPoint(eLo), planeY);
        }

        // Samples about 97 points along the bottom edge, one pixel apart at the least. A
        // 1920-pixel width gives a 20-pixel step.
        var stripStep = Mathf.Clamp(r.width / 96f, 1f, r.width);
        for (float x = r.xMin; x <= r.xMax; x += stripStep)
        {
            if (FloorPlaneRaycast(cam, plane, new Vector2(x, r.yMin), out var r1, out var e1))
                return FlatY(r1.GetPoint(e1), planeY);
        }

        var origin = cam.transform.position;
        // If the camera looks straight down, its forward has no horizontal part, so the cross
        // product of its right vector and world up is used instead.
        var horiz = Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up);
        if (horiz.sqrMagnitude < 1e-8f)
            horiz = Vector3.Cross(cam.transform.right, Vector3.up);
        horiz.Normalize();
        // A point 50000 units away only sets the direction, because the head still advances at
        // moveSpeed.
        var far = origin + horiz * 50000f;
        return FlatY(far, planeY);
    }

    /// <summary>
    /// The steps run in a fixed order. Bones are snapped to the floor before their capsules and
    /// bodies are built. Transforms are synced before the joints read bone positions for their
    /// anchors. Capsules must exist before collisions between neighbours are ignored and the head
    /// capsule is cached.
    /// </summary>
    private void OnEnable()
    {
        Debug.Log("OnEnable", this);
        if (!targetCamera)
            targetCamera = Camera.main;

        if (!floor)
        {
            Debug.LogError("SnakePhysicsController: Floor must be assigned.", this);
            // Disabling stops FixedUpdate, so no code path reads the missing floor.
            enabled = false;
            return;
        }

        // A second enable keeps the chain it resolved before: the body bones now sit under the
        // armature, so resolving again would find the head alone.
        if (_bones.Length == 0)
            ResolveBoneChain();

        if (_bones.Length > 1)
        {
            // Keeping world pose, the body bones stop inheriting their chain parent's motion and
            // move only through their rigidbodies and joints. The head keeps its original parent.
            var bodyRoot = armature != null ? armature : transform;
            for (var i = 1; i < _bones.Length; i++)
            {
                if (_bones[i])
                    _bones[i].SetParent(bodyRoot, true);
            }
        }

        var y0 = PlaneY;
        foreach (var bone in _bones)
        {
            if (!bone) continue;
            // Snaps each bone to the floor height, matching the frozen Y position on the
            // rigidbodies.
            bone.position = FlatY(bone.position, y0);
        }

        EnsureBoneCapsules();
        SetupRigidbodies();
        // Syncing makes the rigidbody poses match the snapped transforms before the joint anchors
        // are computed.
        Physics.SyncTransforms();
        SetupJoints();

        // Adjacent capsules always overlap at joints — ignore to prevent jitter.
        for (var i = 0; i < _bones.Length - 1; i++)
        {
            var a = _bones[i]?.GetComponent<CapsuleCollider>();
            var b = _bones[i + 1]?.GetComponent<CapsuleCollider>();
            if (a && b)
                Physics.IgnoreCollision(a, b);
        }

        _headCap = _bones.Length > 0 ? _bones[0].GetComponent<CapsuleCollider>() : null;
    }

    /// <summary>True only for the chain root capsule (mouse-driven head), for sword / object hits in scene.</summary>
    public bool IsHeadBoneCapsule(Collider collider)
    {
        // Only the capsule cached as the head in OnEnable matches.
        return collider != null && ReferenceEquals(collider, _headCap);
    }

    /// <summary>True for any bone capsule on this snake chain.</summary>
    public bool IsSnakeBoneCapsule(Collider collider)
    {
        // Matching is by transform, so any CapsuleCollider on a chain bone counts. The lookup is a
        // linear scan over the chain.
        if (collider == null || _bones == null || collider is not CapsuleCollider)
            return false;

        var t = collider.transform;
        for (var i = 0; i < _bones.Length; i++)
        {
            if (_bones[i] != null && ReferenceEquals(t, _bones[i]))
                return true;
        }

        return false;
    }

    /// <summary>Current world-space pivot of the snake head bone (for effects that must not follow the snake).</summary>
    public bool TryGetHeadWorldPosition(out Vector3 position)
    {
        if (_bones == null || _bones.Length == 0 || !_bones[0])
        {
            position = default;
            return false;
        }

        position = _bones[0].position;
        return true;
    }

    /// <summary>Approximate head capsule radius in world XZ.</summary>
    public float HeadCapsuleApproxWorldRadiusXZ()
    {
        // Before OnEnable has cached the head, this returns the configured radius unscaled.
        if (_headCap != null)
            return CapsuleWorldRadiusXZHead(_headCap);

        return boneCapsuleRadius;
    }

    /// <summary>
    /// Projected XZ extent of a <see cref="CapsuleCollider"/> in world space (capsule axis / height use this axis).
    /// </summary>
    private static float CapsuleWorldRadiusXZHead(CapsuleCollider c)
    {
        // The radius scales by the larger of the two scales off the capsule axis. With the Y axis,
        // a radius of 0.22 and scale (2, 1, 3), the result is 0.66. Any other direction value is
        // treated like the Y axis.
        Vector3 s = c.transform.lossyScale;
        var ax = Mathf.Abs(s.x);
        var ay = Mathf.Abs(s.y);
        var az = Mathf.Abs(s.z);
        return c.direction switch
        {
            0 => c.radius * Mathf.Max(ay, az),
            1 => c.radius * Mathf.Max(ax, az),
            2 => c.radius * Mathf.Max(ax, ay),
            _ => c.radius * Mathf.Max(ax, az)
        };
    }

    /// <summary>
    /// DestroyImmediate removes old capsules now rather than at frame end, so later GetComponent
    /// calls in OnEnable find only the new ones. Each capsule runs along the bone's local Y and is
    /// offset 0.5 units up it.
    /// </summary>
    private void EnsureBoneCapsules()
    {
        Debug.Log("Ensuring bone capsules", this);
        var count = _bones.Length;
        for (var i = 0; i < count; i++)
        {
            var bone = _bones[i];
            if (!bone) continue;

            // Rebuild runtime colliders every OnEnable so saved scene overrides do not carry over.
            var cols = bone.GetComponents<CapsuleCollider>();
            for (var c = 0; c < cols.Length; c++)
                DestroyImmediate(cols[c]);

            var col = bone.gameObject.AddComponent<CapsuleCollider>();
            var isTail = count > 1 && i == count - 1;
            col.direction = 1;
            col.center = new Vector3(0f, 0.5f, 0f);
            col.isTrigger = false;
            col.radius = isTail ? tailCapsuleRadius : boneCapsuleRadius;
            col.height = isTail ? tailCapsuleHeight : boneCapsuleHeight;
        }
    }

    /// <summary>
    /// Existing bodies are replaced so every enable starts from these settings. Frozen Y position
    /// and frozen X/Z rotation keep the motion planar, with yaw only. The kinematic head uses
    /// speculative continuous detection because it is moved by MovePosition.
    /// </summary>
    private void SetupRigidbodies()
    {
        Debug.Log("Setting up rigidbodies", this);
        _rigidbodies = new Rigidbody[_bones.Length];

        for (var i = 0; i < _bones.Length; i++)
        {
            var bone = _bones[i];
            if (!bone) continue;

            var existing = bone.GetComponent<Rigidbody>();
            if (existing)
                DestroyImmediate(existing);

            var rb = bone.gameObject.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.isKinematic = i == 0;
            rb.linearDamping = linearDrag;
            rb.angularDamping = angularDrag;
            rb.constraints = RigidbodyConstraints.FreezePositionY
                             | RigidbodyConstraints.FreezeRotationX
                             | RigidbodyConstraints.FreezeRotationZ;

            rb.collisionDetectionMode = i == 0
                ? CollisionDetectionMode.ContinuousSpeculative
                : CollisionDetectionMode.Discrete;

            _rigidbodies[i] = rb;
        }
    }

    /// <summary>
    /// Each body bone is hinged to the bone before it, with the anchor at its own pivot.
    /// `connectedAnchor` is that pivot expressed in the predecessor's space, so every joint starts
    /// at rest. The axis is world up in the bone's frame, which allows yaw only. Old joints are
    /// removed first so repeated enables do not stack them.
    /// </summary>
    private void SetupJoints()
    {
        Debug.Log("Setting up joints", this);
        for (var i = 1; i < _bones.Length; i++)
        {
            if (!_bones[i] || _rigidbodies[i] == null || _rigidbodies[i - 1] == null) continue;

            foreach (var old in _bones[i].GetComponents<Joint>())
                DestroyImmediate(old);

            var joint = _bones[i].gameObject.AddComponent<HingeJoint>();
            joint.connectedBody = _rigidbodies[i - 1];
            joint.anchor = Vector3.zero;
            joint.autoConfigureConnectedAnchor = false;
            joint.connectedAnchor = _bones[i - 1].InverseTransformPoint(_bones[i].position);
            joint.axis = _bones[i].InverseTransformDirection(Vector3.up);
        }
    }

    /// <summary>
    /// On either warning, `_bones` stays as it was. With an empty chain, OnEnable builds nothing
    /// and FixedUpdate returns at once.
    /// </summary>
    private void ResolveBoneChain()
    {
        if (armature == null)
        {
            Debug.LogWarning("SnakePhysicsController: Armature not assigned.", this);
            return;
        }

        if (armature.childCount == 0)
        {
            Debug.LogWarning("SnakePhysicsController: Armature has no children.", this);
            return;
        }

        var list = new System.Collections.Generic.List<Transform>();
        CollectLinearChain(armature.GetChild(0), list);

        // Reversing puts the tail tip at index 0, making it the kinematic, pointer-driven head.
        if (reverseBoneChain)
            list.Reverse();

        _bones = list.ToArray();
    }

    /// <summary>
    /// At each level the walk follows only the first child and ignores its siblings. It ends at the
    /// first leaf.
    /// </summary>
    private static void CollectLinearChain(Transform start, System.Collections.Generic.List<Transform> dst)
    {
        var t = start;
        while (t != null)
        {
            dst.Add(t);
            if (t.childCount == 0) break;
            if (t.childCount > 1)
                Debug.LogWarning($"Bone '{t.name}' has {t.childCount} children; using first.", t);

            t = t.GetChild(0);
        }
    }

    private void FixedUpdate()
    {
        if (!ForestSnakeSessionState.GameplayActive || _movementFrozen || !floor || _rigidbodies.Length == 0 || _rigidbodies[0] == null) return;

        var planeY = PlaneY;
        var ground = new Plane(Vector3.up, new Vector3(0f, planeY, 0f));

        var clamped = ClampPointerPixelsToCameraRect(targetCamera, SubsceneExtensions.GetPointerPixels(microsceneForMouse));
        var mouseOnPlane = MouseWorldOnFloorPlane(targetCamera, ground, planeY, clamped);

        var from = FlatY(_rigidbodies[0].position, planeY);
        // Example: from (0, y, 0) toward a pointer hit at (5, y, 0), at speed 10 and a 0.02 s
        // step, the head moves to (0.2, y, 0).
        var desired = Vector3.MoveTowards(from, mouseOnPlane, moveSpeed * Time.fixedDeltaTime);
        var next = FlatY(ClampHeadMove(from, desired), planeY);
        // The head body is kinematic, so MovePosition carries it, and the hinge joints pull the
        // dynamic body bones after it.
        _rigidbodies[0].MovePosition(next);
    }

    /// <summary>
    /// Sweeps the head capsule toward <paramref name="to"/> so the (kinematic) head stops at obstacle faces
    /// instead of phasing through them. Y is unchanged — floor plane lock handles vertical.
    /// </summary>
    private Vector3 ClampHeadMove(Vector3 from, Vector3 to)
    {
        // A layer mask of 0 turns clamping off, and so does a missing head capsule.
        if (_headCap == null || obstacleLayers == 0) return to;

        ToWorldCapsule(_headCap, out var p0, out var p1, out var r);

        var delta = to - from;
        var dist = delta.magnitude;
        // Returning here avoids dividing by a near-zero distance.
        if (dist <= 1e-6f) return to;
        var dir = delta / dist;

        var hitCount = Physics.CapsuleCastNonAlloc(
            p0, p1, r, dir, _castHits, dist,
            obstacleLayers, QueryTriggerInteraction.Ignore);

        var safeDist = dist;
        for (var i = 0; i < hitCount; i++)
        {
            var h = _castHits[i];
            // Skips surfaces facing mostly up.
            if (h.normal.y > 0.5f) continue;          // floor (belt-and-braces)
            var rb = h.rigidbody;
            if (rb != null && !rb.isKinematic) continue; // dynamic props: let physics deal with it

            // Example: a move of 0.2 with a hit at 0.15 and a skin of 0.02 allows 0.13. A hit at
            // 0.01 gives max(0, -0.01) = 0, so the head stays put rather than backing up.
            safeDist = Mathf.Min(safeDist, Mathf.Max(0f, h.distance - collisionSkin));
        }

        return from + dir * safeDist;
    }

    private static void ToWorldCapsule(CapsuleCollider c, out Vector3 point0, out Vector3 point1, out float radius)
    {
        var t = c.transform;
        var center = t.TransformPoint(c.center);
        var s = t.lossyScale;
        var sx = Mathf.Abs(s.x);
        var sy = Mathf.Abs(s.y);
        var sz = Mathf.Abs(s.z);

        // Half the length of the capsule's inner segment. A height of 1.25 and radius of 0.22 give
        // 0.405. Clamping at zero turns a capsule shorter than its diameter into a sphere.
        var halfH = Mathf.Max(0f, (c.height - c.radius * 2f) * 0.5f);
        var axialHalfWorld = c.direction switch
        {
            0 => halfH * sx,
            1 => halfH * sy,
            2 => halfH * sz,
            _ => halfH * sy
        };

        var axisDir = c.direction switch
        {
            0 => t.right,
            1 => t.up,
            2 => t.forward,
            _ => t.up
        };

        point0 = center - axisDir * axialHalfWorld;
        point1 = center + axisDir * axialHalfWorld;

        // Uses the same scale rule as CapsuleWorldRadiusXZHead.
        radius = c.direction switch
        {
            0 => c.radius * Mathf.Max(sy, sz),
            1 => c.radius * Mathf.Max(sx, sz),
            2 => c.radius * Mathf.Max(sx, sy),
            _ => c.radius * Mathf.Max(sx, sz)
        };
    }
}
