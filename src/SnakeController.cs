/*
 * Drives a chain of bones across a horizontal floor so the first bone chases the pointer and the
 * rest trail behind it. Awake builds a linear chain from the armature's first child, detaches
 * bones from one another, fits capsule colliders to them and snaps them to the floor height. Start
 * then records rest rotations and can derive the bone spacing. Each physics step projects the
 * pointer onto the floor, picks a speed from boost, acceleration and the previous step's collision
 * pushback, and moves the head. It then pulls each following bone to a fixed gap behind its
 * predecessor, re-orients the bones and depenetrates them. Depenetrate writes _headPushbackMag,
 * and the next FixedUpdate reads it to slow the head, so each step's collisions shape the speed of
 * the following step.
 */
using System.Collections.Generic;
using torrirex.common;
using UnityEngine;

/// <summary>
/// Snake head follows a pointer ray onto the floor; other bones chain up the armature.
/// The pointer is read in the space of <see cref="microsceneForMouse"/> (the Subscene that owns this motor)
/// through <see cref="SubsceneExtensions.GetPointerPixels"/>, so mouse coords match the scaled UI quad.
/// </summary>
public class SnakeController : MonoBehaviour
{
    /// <summary>
    /// If left unassigned, Awake falls back to Camera.main; this camera casts the pointer rays, and
    /// its pixel rect bounds the pointer clamp.
    /// </summary>
    [SerializeField] private Camera targetCamera;
    [Tooltip("When the gameplay camera renders into a RenderTexture on a RawImage, assign the owning Subscene so mouse coords match the scaled UI quad.")]
    [SerializeField] private torrirex.common.Subscene microsceneForMouse;
    [Tooltip("Floor transform (parallel to XZ). Snake and mouse projection use this transform's world Y.")]
    [SerializeField] private Transform floor;

    /// <summary>Set armature (assigned root; first child starts the chain). Bone 0 is the first child of armature.</summary>
    [SerializeField] private Transform armature;

    /// <summary>
    /// When false, the snake moves every step as if the left button were held; when true, it moves
    /// only while mouse button 0 is down.
    /// </summary>
    [SerializeField] private bool clickToMove = true;
    /// <summary>
    /// World units per second; this is also the base for the acceleration rate (moveSpeed /
    /// accelTime) and for normalizing pushback against one full step's travel.
    /// </summary>
    [SerializeField] private float moveSpeed = 10f;

    [Tooltip("Seconds to accelerate from rest to full speed (and to stop). Gives smooth start/stop feel.")]
    [SerializeField, Min(0f)] private float accelTime = 0.25f;

    [Tooltip("Speed multiplier applied as a brief burst at the very start of each new movement. 1 = no boost; ~1.5 gives a subtle 'overrev' that settles back to moveSpeed.")]
    [SerializeField, Min(1f)] private float startBoostMult = 1.45f;

    [Tooltip("How much head speed is reduced when collisions push back against it. 0 = no effect; 1 = full stop under max push. Naturally prevents tunneling and adds weight.")]
    [SerializeField, Range(0f, 1f)] private float collisionSpeedDamp = 0.65f;

    /// <summary>Gap between consecutive bones. Auto-computed from armature in Start if ≤ 0.</summary>
    [Tooltip("Gap between consecutive bones (XZ world units). Leave 0 to auto-compute from rest pose.")]
    [SerializeField] private float segmentSpacing;

    [Header("Collision")]
    [Tooltip("Environment layers that all bones are pushed out of. Default ~0 = everything.")]
    [SerializeField] private LayerMask obstacleLayers = ~0;

    [Tooltip("Small standoff distance left after depenetration so capsules don't re-overlap next frame.")]
    [SerializeField, Min(0f)] private float collisionSkin = 0.02f;

    [Tooltip("Maximum world-space distance any bone can be pushed by depenetration in a single frame. Caps jitter from large overlap corrections. 0 = unlimited.")]
    [SerializeField, Min(0f)] private float maxDepenetrationPerFrame = 0.5f;

    [Header("Bone capsules")]
    [Tooltip("CapsuleCollider height axis = local Y (Blender export). Applies to every bone on Awake.")]
    [SerializeField, Min(0.01f)] private float boneCapsuleRadius = 0.22f;
    /// <summary>
    /// Full capsule length along local Y, end caps included. The capsule center is fixed at 0.5 on
    /// Y, so the capsule sits centered half a unit up the bone whatever its height.
    /// </summary>
    [SerializeField, Min(0.01f)] private float boneCapsuleHeight = 1.25f;

    /// <summary>
    /// Speed actually applied this step; it eases toward the target speed and is zeroed by
    /// RestoreRestPose.
    /// </summary>
    private float _currentSpeed;
    /// <summary>
    /// Counts down from accelTime * 0.6 after each new movement start and drives the boost ratio.
    /// </summary>
    private float _boostTimer;
    /// <summary>
    /// pointerDown from the previous step, so the boost fires only on a not-moving to moving
    /// transition.
    /// </summary>
    private bool _wasMoving;
    /// <summary>
    /// Written at the end of Depenetrate and read by the next FixedUpdate.
    /// </summary>
    private float _headPushbackMag;   // magnitude of collision correction this frame

    /// <summary>
    /// Head first; every per-bone array (rest data, capsules) is indexed in parallel with this one.
    /// It stays empty if the chain can't be resolved, which disables FixedUpdate.
    /// </summary>
    private Transform[] _bones = System.Array.Empty<Transform>();
    /// <summary>
    /// Rest rotations recorded in Start; OrientBones applies its heading change on top of these.
    /// </summary>
    private Quaternion[] _boneRestRots = System.Array.Empty<Quaternion>();
    /// <summary>
    /// Each bone's local Y axis in world space at rest; OrientBones rotates from this direction to
    /// the live heading.
    /// </summary>
    private Vector3[] _boneRestDirs = System.Array.Empty<Vector3>();
    /// <summary>
    /// Slots stay null for missing bones and for bones named with an "_end" suffix, so every loop
    /// over capsules skips null entries.
    /// </summary>
    private CapsuleCollider[] _capsules;

    // Movement freeze + rest-pose snapshot
    private bool _movementFrozen;
    /// <summary>
    /// Only gates FixedUpdate; while frozen, bones keep whatever pose they are given.
    /// </summary>
    public bool IsMovementFrozen => _movementFrozen;
    public void SetMovementFrozen(bool frozen) => _movementFrozen = frozen;

    /// <summary>Save the current tick world pose of every bone. Call once at cutscene intro start.</summary>
    public void CaptureRestPose()
    {
        // The snapshot is sized to the bone count at capture time. Null bones leave default
        // entries, which RestoreRestPose never applies because it skips those bones too.
        int n = _bones.Length;
        if (n == 0) return;
        _restWorldPos = new Vector3[n];
        _restWorldRot = new Quaternion[n];
        for (int i = 0; i < n; i++)
        {
            if (_bones[i])
            {
                _restWorldPos[i] = _bones[i].position;
                _restWorldRot[i] = _bones[i].rotation;
            }
        }
    }

    /// <summary>Hard-snap all bones back to their captured rest pose. Call after a cutscene finishes to reset dirty live state.</summary>
    public void RestoreRestPose()
    {
        // A snapshot that is missing or was taken with a different bone count is ignored rather
        // than partially applied.
        if (_bones.Length == 0 || _restWorldPos == null || _restWorldRot == null
            || _restWorldPos.Length != _bones.Length
            || _restWorldRot.Length != _bones.Length)
            return;
        for (int i = 0; i < _bones.Length; i++)
        {
            if (_bones[i])
                _bones[i].SetPositionAndRotation(_restWorldPos[i], _restWorldRot[i]);
        }
        // Pushes the direct transform writes into the physics scene. Speed and boost state are
        // then cleared, so the next movement starts from rest and triggers a fresh boost.
        Physics.SyncTransforms();
        _currentSpeed   = 0f;
        _boostTimer     = 0f;
        _wasMoving      = false;
        _headPushbackMag = 0f;
    }

    private Quaternion[] _restWorldRot;
    private Vector3[] _restWorldPos;

    /// <summary>
    /// Callers read this only after floor has been checked (Awake returns early, FixedUpdate guards
    /// !floor).
    /// </summary>
    private float PlaneY => floor.position.y;

    private static Vector3 Flat(Vector3 v, float y) => new Vector3(v.x, y, v.z);

    /// <summary>
    /// Maps each snake capsule to its bone index; overlap and IsSnakeBoneCapsule checks use it to
    /// recognise the snake's own colliders.
    /// </summary>
    private readonly Dictionary<Collider, int> _colliderToBoneIdx = new Dictionary<Collider, int>();
    /// <summary>
    /// OverlapCapsuleNonAlloc reports at most 32 colliders per bone query.
    /// </summary>
    private readonly Collider[] _overlapBuffer = new Collider[32];
    /// Scratch buffer for the post-pushback obstacle check.
    private readonly Collider[] _blockCheckBuffer = new Collider[8];

    /// <summary>
    /// The upper bound is max - 1, so the point stays on the last pixel: a rect from 0 to 640
    /// clamps x to [0, 639]. Max() keeps the range valid for an empty rect.
    /// </summary>
    private static Vector2 ClampPointerPixelsToCameraRect(Camera cam, Vector2 pixels)
    {
        if (cam == null) return pixels;
        var pr = cam.pixelRect;
        pixels.x = Mathf.Clamp(pixels.x, pr.xMin, Mathf.Max(pr.xMin, pr.xMax - 1f));
        pixels.y = Mathf.Clamp(pixels.y, pr.yMin, Mathf.Max(pr.yMin, pr.yMax - 1f));
        return pixels;
    }

    /// <summary>
    /// Counts as a hit only when the floor lies strictly ahead of the ray origin. Plane.Raycast
    /// fails for parallel rays and for planes behind the origin.
    /// </summary>
    private static bool FloorPlaneRaycast(Camera cam, Plane plane, Vector2 screenPx, out Ray ray, out float enter)
    {
        ray = cam.ScreenPointToRay(screenPx);
        return plane.Raycast(ray, out enter) && enter > 1e-5f;
    }

    /// <summary>
    /// Intersect the floor with the pointer ray. If the pointer ray misses, checks the bottom of the view at the
    /// same screen X and bisects upward toward the pointer so the goal tracks the cursor; failing that, scans the
    /// bottom edge horizontally, and finally falls back to a far point ahead of the camera.
    /// </summary>
    private static Vector3 MouseWorldOnFloorPlane(Camera cam, Plane plane, float planeY, Vector2 pointerPxClamped)
    {
        if (FloorPlaneRaycast(cam, plane, pointerPxClamped, out var ray, out var enter))
            return Flat(ray.GetPoint(enter), planeY);

        // From here on, the pointer's row is above the horizon. The search keeps its column and
        // hunts downward for the floor.
        var pr = cam.pixelRect;
        float px = Mathf.Clamp(pointerPxClamped.x, pr.xMin, Mathf.Max(pr.xMin, pr.xMax - 1f));
        float yTop = Mathf.Clamp(pointerPxClamped.y, pr.yMin, Mathf.Max(pr.yMin, pr.yMax - 1f));
        float yLo = pr.yMin;

        // If the bottom row in the pointer's column hits the floor, the floor is visible in that
        // column.
        if (FloorPlaneRaycast(cam, plane, new Vector2(px, yLo), out var rayLo, out var enterLo))
        {
            if (FloorPlaneRaycast(cam, plane, new Vector2(px, yTop), out var rayTop, out var enterTop))
                return Flat(rayTop.GetPoint(enterTop), planeY);

            // Bisection keeps yLo on a hit and yTop on a miss until they are within half a pixel;
            // a 400 px gap needs 10 halvings. The result is the floor point nearest the horizon
            // directly below the pointer.
            while (yTop - yLo > 0.5f)
            {
                float mid = (yLo + yTop) * 0.5f;
                // Stops if float precision makes the midpoint equal one of the bounds.
                if (mid <= yLo || mid >= yTop)
                    break;
                if (FloorPlaneRaycast(cam, plane, new Vector2(px, mid), out _, out _))
                    yLo = mid;
                else
                    yTop = mid;
            }

            // Re-casts at the final hit row to get the actual world point.
            FloorPlaneRaycast(cam, plane, new Vector2(px, yLo), out var rayLoEnd, out var hitEnter);
            return Flat(rayLoEnd.GetPoint(hitEnter), planeY);
        }

        // Samples the bottom edge in about 96 steps of at least one pixel; a 1920 px wide view
        // steps 20 px at a time.
        float horizStep = Mathf.Clamp(pr.width / 96f, 1f, pr.width);
        for (float x = pr.xMin; x <= pr.xMax; x += horizStep)
        {
            if (FloorPlaneRaycast(cam, plane, new Vector2(x, pr.yMin), out var rayHit, out var enterHit))
                return Flat(rayHit.GetPoint(enterHit), planeY);
        }

        return FallbackFarPointOnFloor(cam, planeY);
    }

    /// <summary>
    /// Returns a point 50000 units out along the camera's horizontal heading, so the head keeps
    /// moving roughly where the camera looks.
    /// </summary>
    private static Vector3 FallbackFarPointOnFloor(Camera cam, float planeY)
    {
        var camT = cam.transform;
        var origin = camT.position;
        var horiz = Vector3.ProjectOnPlane(camT.forward, Vector3.up);
        // When the camera looks straight up or down, its forward has no horizontal part, so the
        // horizontal heading comes from right × up instead.
        if (horiz.sqrMagnitude < 1e-8f)
            horiz = Vector3.Cross(camT.right, Vector3.up);
        horiz.Normalize();
        float dist = 50000f;
        return Flat(origin + horiz * dist, planeY);
    }

    private void Awake()
    {
        if (!targetCamera)
            targetCamera = Camera.main;
        if (floor == null)
        {
            Debug.LogError("SnakeController: Floor must be assigned.", this);
            return;
        }

        // The order matters: resolve the chain, detach the bones, add capsules, then flatten the
        // positions onto the floor.
        ResolveBoneChain();

        if (_bones.Length > 1)
        {
            // Reparenting with world positions kept leaves the pose unchanged, but bones no longer
            // inherit their predecessor's movement, so FixedUpdate can place each one
            // independently. Bone 0 keeps its original parent.
            Transform reparentTo = armature != null ? armature : transform;
            for (int i = 1; i < _bones.Length; i++)
            {
                if (_bones[i])
                    _bones[i].SetParent(reparentTo, true);
            }
        }

        RebuildBoneCapsules();

        // Every bone is moved to the floor's world Y before Start records rest rotations and
        // spacing.
        float y = PlaneY;
        for (int i = 0; i < _bones.Length; i++)
        {
            if (_bones[i])
                _bones[i].position = Flat(_bones[i].position, y);
        }
    }
    /// <summary>
    /// Runs after Awake has reparented and flattened the bones, so the rest data describes the
    /// flattened pose.
    /// </summary>
    private void Start()
    {
        _boneRestRots = new Quaternion[_bones.Length];
        _boneRestDirs = new Vector3[_bones.Length];
        for (int i = 0; i < _bones.Length; i++)
        {
            _boneRestRots[i] = _bones[i].rotation;
            _boneRestDirs[i] = _bones[i].rotation * Vector3.up;
        }

        // Auto spacing is the mean XZ gap between neighbours: bones at x = 0, 1 and 3 give total 3
        // over 2 gaps, so 1.5.
        if (segmentSpacing <= 0f && _bones.Length > 1)
        {
            float total = 0f;
            for (int i = 1; i < _bones.Length; i++)
            {
                Vector3 a = Flat(_bones[i - 1].position, 0f);
                Vector3 b = Flat(_bones[i].position, 0f);
                total += Vector3.Distance(a, b);
            }
            segmentSpacing = total / (_bones.Length - 1);
            Debug.Log($"SnakeController: auto segmentSpacing = {segmentSpacing:F3}", this);
        }
    }

    /// <summary>
    /// Reuses the first CapsuleCollider on each bone, or adds one, and overwrites its settings. The
    /// dictionary is rebuilt from scratch so it matches the new capsules.
    /// </summary>
    private void RebuildBoneCapsules()
    {
        Debug.Log("Rebuilding bone capsules", this);
        int n = _bones.Length;
        _capsules = new CapsuleCollider[n];
        _colliderToBoneIdx.Clear();

        for (int i = 0; i < n; i++)
        {
            Transform b = _bones[i];
            if (!b) continue;
            if (b.name.EndsWith("_end")) continue;

            var all = b.GetComponents<CapsuleCollider>();
            // Counting down to index 1 destroys every extra capsule and keeps only the first.
            for (int k = all.Length - 1; k > 0; k--)
                DestroyImmediate(all[k]);

            var cap = b.GetComponent<CapsuleCollider>();
            if (!cap)
                cap = b.gameObject.AddComponent<CapsuleCollider>();

            cap.direction = 1;              // Y axis (matches Blender bone orientation)
            cap.center = new Vector3(0f, 0.5f, 0f);
            cap.isTrigger = false;
            cap.radius = boneCapsuleRadius;
            cap.height = boneCapsuleHeight;

            _capsules[i] = cap;
            _colliderToBoneIdx[cap] = i;
        }
    }

        /// <summary>
        /// Matches only the exact collider stored for bone 0; if the head has no capsule, the slot
        /// is null and the result is false.
        /// </summary>
        public bool IsHeadBoneCapsule(Collider collider)
    {
        return collider != null && _capsules != null && _capsules.Length > 0
               && (ReferenceEquals(collider, _capsules[0]));
    }

    public bool IsSnakeBoneCapsule(Collider collider)
    {
        return collider != null && _colliderToBoneIdx.ContainsKey(collider);
    }

    /// <summary>World position of the first chain bone (snake head), for goal markers that should sit on the head.</summary>
    public bool TryGetHeadWorldPosition(out Vector3 position)
    {
        // Reports false when there is no chain or the head transform has been destroyed.
        if (_bones == null || _bones.Length == 0 || !_bones[0])
        {
            position = default;
            return false;
        }

        position = _bones[0].position;
        return true;
    }

    /// <summary>Approximate world radius for circle-vs-head tests on the floor plane (uses head bone capsule).</summary>
    public float HeadCapsuleApproxWorldRadiusXZ()
    {
        // Without a head capsule this returns the configured radius with no scale applied.
        if (_capsules != null && _capsules.Length > 0 && _capsules[0] != null)
            return CapsuleWorldRadiusXZ(_capsules[0]);
        return boneCapsuleRadius;
    }

    /// <summary>Maximum world-space radius perpendicular to the capsule height axis (accounts for non-uniform scale).</summary>
    private static float CapsuleWorldRadiusXZ(CapsuleCollider c)
    {
        // Uses the larger of the two scale axes perpendicular to the height axis; scale (2, 1, 3)
        // with direction 1 gives radius * 3.
        Vector3 s = c.transform.lossyScale;
        float x = Mathf.Abs(s.x);
        float y = Mathf.Abs(s.y);
        float z = Mathf.Abs(s.z);
        return c.direction switch
        {
            0 => c.radius * Mathf.Max(y, z),
            1 => c.radius * Mathf.Max(x, z),
            2 => c.radius * Mathf.Max(x, y),
            _ => c.radius * Mathf.Max(x, z)
        };
    }
    /// <summary>
    /// On either warning, _bones stays empty, and FixedUpdate then does nothing.
    /// </summary>
    private void ResolveBoneChain()
    {
        if (armature == null)
        {
            Debug.LogWarning("SnakeController: Armature not assigned.", this);
            return;
        }

        if (armature.childCount == 0)
        {
            Debug.LogWarning("SnakeController: Armature has no children.", this);
            return;
        }

        var chain = new List<Transform>();
        CollectLinearChain(armature.GetChild(0), chain);
        _bones = chain.ToArray();
    }

    private static void CollectLinearChain(Transform start, List<Transform> dst)
    {
        // Follows the first child at each level and stops at a leaf before calling GetChild(0), so
        // a leaf ends the chain safely. Branches are reported, and their extra children are
        // ignored.
        for (Transform t = start; t != null; t = t.GetChild(0))
        {
            dst.Add(t);
            if (t.childCount == 0)
                break;
            if (t.childCount > 1)
            {
                Debug.LogWarning(
                    $"Bone '{t.name}' has {t.childCount} children; using first.", t);
            }
        }
    }

    /// <summary>
    /// Only writes a log line; it changes no snake state.
    /// </summary>
    public void DoNothing()
    {
        Debug.Log("Doing nothing", this);
    }

    /// <summary>
    /// Skips the step while gameplay is inactive or frozen, without a floor or head, or with no
    /// spacing (for example a single-bone chain with auto spacing).
    /// </summary>
    private void FixedUpdate()
    {
        if (!ForestSnakeSessionState.GameplayActive || _movementFrozen || !floor || _bones.Length == 0 || !_bones[0] || segmentSpacing <= 0f)
            return;

        float stepY = PlaneY;
        var movePlane = new Plane(Vector3.up, new Vector3(0f, stepY, 0f));
        Vector2 pointerPx = ClampPointerPixelsToCameraRect(targetCamera, microsceneForMouse.GetPointerPixels());
        Vector3 goal = MouseWorldOnFloorPlane(targetCamera, movePlane, stepY, pointerPx);
        // pointerDown means the snake wants to move this step, not only that a button is pressed.
        bool pointerDown = !clickToMove || Input.GetMouseButton(0);

        // --- Start boost: brief overrev at startup for a snappier "take off" feel ---
        if (pointerDown && !_wasMoving)
        {
            // Speed jumps straight to the boosted value instead of ramping up, and the boost
            // window restarts.
            _boostTimer = accelTime * 0.6f;
            _currentSpeed = moveSpeed * startBoostMult;
        }
        _wasMoving = pointerDown;
        if (_boostTimer > 0f)
            _boostTimer = Mathf.Max(0f, _boostTimer - Time.fixedDeltaTime);

        // --- Target speed curve: peaks at startBoostMult during boost, decays to moveSpeed ---
        float boostRatio = pointerDown
            ? Mathf.Lerp(1f, startBoostMult, _boostTimer / Mathf.Max(accelTime * 0.6f, 0.0001f))
            : 1f;

        // --- Collision-aware speed damping: friction-like feel ---
        float pushbackNorm = Mathf.Clamp01(_headPushbackMag / Mathf.Max(moveSpeed * Time.fixedDeltaTime, 0.0001f));
        // With moveSpeed 10 and a 0.02 s step, a full step is 0.2 units. A pushback of 0.1 gives
        // norm 0.5, so speed scales by Lerp(1, 0.35, 0.5) = 0.675.
        float maxSpeed = moveSpeed * boostRatio * Mathf.Lerp(1f, 1f - collisionSpeedDamp, pushbackNorm);
        float targetSpeed = pointerDown ? maxSpeed : 0f;

        // --- Smooth acceleration toward target (no instantaneous yanks) ---
        float accel = accelTime > 0f ? moveSpeed / accelTime : float.MaxValue;
        // Ramps both up and down at moveSpeed / accelTime, so releasing the button slows the snake
        // over about accelTime.
        _currentSpeed = Mathf.MoveTowards(_currentSpeed, targetSpeed, accel * Time.fixedDeltaTime);

        // --- Apply: head toward cursor, body chain after. Collision correction below. ---
        _bones[0].position = Flat(Vector3.MoveTowards(Flat(_bones[0].position, stepY), goal, _currentSpeed * Time.fixedDeltaTime), stepY);
        // Follow-the-leader: each bone is set exactly segmentSpacing from its predecessor along
        // the line to where it was. If the two coincide, the normalized vector is zero and the
        // bone lands on its predecessor.
        for (int i = 1; i < _bones.Length; i++)
        {
            if (!_bones[i]) continue;
            var prev = Flat(_bones[i - 1].position, stepY);
            var cur = Flat(_bones[i].position, stepY);
            cur = prev - (prev - cur).normalized * segmentSpacing;
            _bones[i].position = Flat(cur, stepY);
        }

        // Rotations are set before the sync so the capsules are queried with their current
        // orientation.
        OrientBones(stepY);

        // The transform writes above must reach the physics scene before Depenetrate runs its
        // overlap and penetration queries.
        Physics.SyncTransforms();
        Depenetrate(stepY);
    }


    /// <summary>
    /// Pushes every bone out of non-snake obstacles, then resolves head-versus-body overlaps.
    /// The total correction applied to the head is stored for speed damping on the next step.
    /// </summary>
    private void Depenetrate(float y)
    {
        if (_capsules == null) return;

        // Total obstacle push applied to the head this step.
        float headCorrectionAccum = 0f;

        // 1. Push every bone out of every non-self collider (this is what keeps tail in free space).
        for (int i = 0; i < _bones.Length; i++)
        {
            if (!_bones[i] || !_capsules[i]) continue;
            var cap = _capsules[i];
            ToWorldCapsule(cap, out Vector3 p0, out Vector3 p1, out float radius);

            // Trigger colliders are ignored, so only solid obstacles push the bones.
            int n = Physics.OverlapCapsuleNonAlloc(p0, p1, radius, _overlapBuffer, obstacleLayers, QueryTriggerInteraction.Ignore);
            Vector3 push = Vector3.zero;

            for (int j = 0; j < n; j++)
            {
                var other = _overlapBuffer[j];
                if (other == cap) continue;
                if (_colliderToBoneIdx.ContainsKey(other)) continue; // skip snake bones

                // Uses the bone's live pose. dir and dist describe how far to move this capsule to
                // separate it from the obstacle.
                if (Physics.ComputePenetration(
                        cap, _bones[i].position, _bones[i].rotation,
                        other, other.transform.position, other.transform.rotation,
                        out Vector3 dir, out float dist))
                {
                    // Pushes from all obstacles are summed, so two opposing walls can partly
                    // cancel each other.
                    push += dir * (dist + collisionSkin);
                }
            }
            if (push.sqrMagnitude > 1e-10f)
            {
                // A clamped push keeps its direction but shrinks to the limit, leaving the rest of
                // the overlap for later steps.
                if (maxDepenetrationPerFrame > 0f && push.sqrMagnitude > maxDepenetrationPerFrame * maxDepenetrationPerFrame)
                    push = push.normalized * maxDepenetrationPerFrame;
                _bones[i].position = Flat(_bones[i].position + push, y);
                if (i == 0) headCorrectionAccum += push.magnitude;
            }
        }

        // 2. Resolve head-body overlaps: push the body bone away, or the head if that bone would land in an obstacle.
        if (_bones.Length < 3 || !_capsules[0])
        {
            // The head's own obstacle push still damps the next step.
            _headPushbackMag = headCorrectionAccum;
            return;
        }

        // headBlockedAccum gathers pushes that fall on the head because a body bone had no free
        // room; headBlockedMagAccum sums every raw head-body penetration.
        Vector3 headBlockedAccum = Vector3.zero;
        float headBlockedMagAccum = 0f;

        // Starts at bone 2, so the head's immediate neighbour is never tested against it.
        for (int i = 2; i < _bones.Length; i++)
        {
            if (!_bones[i] || !_capsules[i])
                continue;

            // dir points the head out of bone i, so the body bone is moved along -dir.
            if (!Physics.ComputePenetration(
                    _capsules[0], _bones[0].position, _bones[0].rotation,
                    _capsules[i], _bones[i].position, _bones[i].rotation,
                    out Vector3 dir, out float dist))
                continue;

            headBlockedMagAccum += dist;
            float pushMag = Mathf.Min(dist + collisionSkin, maxDepenetrationPerFrame > 0f ? maxDepenetrationPerFrame : float.MaxValue);
            Vector3 pushV = -dir * pushMag;

            // Project the candidate body-bone pushback onto the floor plane and check that it
            // wouldn't put the bone into a non-snake obstacle. If it would, push the head back
            // instead (which also slows the head). Otherwise move the body bone.
            Vector3 candBone = Flat(_bones[i].position + pushV, y);
            // The free-space test moves bone i's current capsule sideways to the candidate spot
            // and uses 2% less radius, so merely touching an obstacle does not count as blocked.
            ToWorldCapsule(_capsules[i], out var bp0, out var bp1, out float bradius);
            Vector3 horizDelta = candBone - _bones[i].position; // XZ only thanks to Flat()
            int bn = Physics.OverlapCapsuleNonAlloc(bp0 + horizDelta, bp1 + horizDelta, bradius * 0.98f,
                _blockCheckBuffer, obstacleLayers, QueryTriggerInteraction.Ignore);
            bool wouldHitNonSnake = false;
            for (int k = 0; k < bn; k++)
            {
                // Any hit that is not a snake capsule blocks the candidate position.
                if (_colliderToBoneIdx.ContainsKey(_blockCheckBuffer[k])) continue;
                wouldHitNonSnake = true;
                break;
            }

            if (wouldHitNonSnake)
            {
                float blockedMag = Mathf.Min(dist + collisionSkin, maxDepenetrationPerFrame > 0f ? maxDepenetrationPerFrame : float.MaxValue);
                // The head takes the push instead, along dir and away from the body.
                headBlockedAccum += dir * blockedMag;
            }
            else
            {
                _bones[i].position = candBone;
            }
        }

        // The pushback combines three parts: the net blocked push on the head, its obstacle
        // correction and all raw penetration depths. The next step's speed damping reads this
        // value.
        _headPushbackMag = headBlockedAccum.magnitude + headCorrectionAccum + headBlockedMagAccum;
        if (headBlockedAccum.sqrMagnitude > 1e-10f)
            _bones[0].position = Flat(_bones[0].position + headBlockedAccum, y);
    }

    /// <summary>
    /// Each bone turns to face its successor, and the last bone continues its predecessor's
    /// heading. The rotation is the swing from rest direction to heading applied to the rest
    /// rotation. It waits until Start has filled the rest arrays.
    /// </summary>
    private void OrientBones(float y)
    {
        if (_boneRestRots.Length != _bones.Length) return;

        for (int i = 0; i < _bones.Length; i++)
        {
            if (!_bones[i])
                continue;

            Vector3 dir;
            if (i < _bones.Length - 1 && _bones[i + 1])
                dir = Flat(_bones[i + 1].position, y) - Flat(_bones[i].position, y);
            else if (i > 0 && _bones[i - 1])
                dir = Flat(_bones[i].position, y) - Flat(_bones[i - 1].position, y);
            else
                continue;

            // Bones that sit on top of their neighbour keep their previous rotation.
            if (dir.sqrMagnitude < 1e-8f)
                continue;

            dir.Normalize();
            Quaternion delta = Quaternion.FromToRotation(_boneRestDirs[i], dir);
            _bones[i].rotation = delta * _boneRestRots[i];
        }
    }

    /// <summary>
    /// Converts a capsule into world segment endpoints and radius for OverlapCapsule. With unit
    /// scale, height 1.25 and radius 0.22, the endpoints lie 0.405 either side of a center 0.5 up
    /// the bone.
    /// </summary>
    private static void ToWorldCapsule(
        CapsuleCollider c,
        out Vector3 point0,
        out Vector3 point1,
        out float radius)
    {
        Transform t = c.transform;
        Vector3 center = t.TransformPoint(c.center);

        Vector3 scale = t.lossyScale;
        float sx = Mathf.Abs(scale.x);
        float sy = Mathf.Abs(scale.y);
        float sz = Mathf.Abs(scale.z);

        // This is the straight part between the two cap centers; heights below twice the radius
        // collapse to a sphere.
        float halfHeight = Mathf.Max(0f, (c.height - c.radius * 2f) * 0.5f);
        float heightHalfScaled;
        switch (c.direction)
        {
            case 0: heightHalfScaled = halfHeight * sx; break;
            case 1: heightHalfScaled = halfHeight * sy; break;
            case 2: heightHalfScaled = halfHeight * sz; break;
            default: heightHalfScaled = halfHeight * sy; break;
        }

        // 0, 1 and 2 select the local X, Y and Z axes, and any other value falls back to Y.
        Vector3 axis = c.direction switch
        {
            0 => t.right,
            1 => t.up,
            2 => t.forward,
            _ => t.up
        };

        Vector3 offset = axis * heightHalfScaled;
        point0 = center - offset;
        point1 = center + offset;

        // The radius scales by the larger perpendicular scale axis, in the same way as
        // CapsuleWorldRadiusXZ.
        radius = c.direction switch
        {
            0 => c.radius * Mathf.Max(sy, sz),
            1 => c.radius * Mathf.Max(sx, sz),
            2 => c.radius * Mathf.Max(sx, sy),
            _ => c.radius * Mathf.Max(sx, sz),
        };
    }
}
