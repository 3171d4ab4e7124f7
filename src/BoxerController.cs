using UnityEngine;
using DG.Tweening;

/// <summary>
/// Moves IK targets with tweens for punches and arced steps, and keeps the hips centred and level
/// above the feet.
/// </summary>
public class BoxerController : MonoBehaviour
{
    [Header("IK Targets")]
    [SerializeField] private Transform leftHandTarget;
    [SerializeField] private Transform rightHandTarget;
    [SerializeField] private Transform leftFootTarget;
    [SerializeField] private Transform rightFootTarget;
    [SerializeField] private Transform lookAtTarget;

    [Header("Settings")]
    [SerializeField] private float punchDuration = 0.1f;
    [SerializeField] private float returnDuration = 0.2f;
    [SerializeField] private Ease punchEase = Ease.OutQuad;
    [SerializeField] private Ease returnEase = Ease.InQuad;
    [Tooltip("If true, mathematically aligns the hips perpendicular to the feet so the boxer faces outward.")]
    [SerializeField] private bool matchHipRotationToFeet = true;

    [Header("Step Settings")]
    [SerializeField] private float stepDuration = 0.3f;
    [SerializeField] private float stepArcHeight = 0.3f;
    [Tooltip("The physics Tag required to click and step on (e.g. 'Floor')")]
    [SerializeField] private string floorTag = "Floor";
    [SerializeField] private Ease stepEase = Ease.InOutQuad;

    [Header("Poses")]
    [SerializeField] private Transform leftHandRest;
    [SerializeField] private Transform leftHandPunch;
    [SerializeField] private Transform rightHandRest;
    [SerializeField] private Transform rightHandPunch;

    [SerializeField] private Transform hipRest;
    [SerializeField] private Transform hipLeftPunch;
    [SerializeField] private Transform hipRightPunch;

    [Header("Bones")]
    [SerializeField] private Transform head;
    [SerializeField] private Transform hipTarget;
    [Tooltip("The actual parent GameObject of the entire skeleton (usually 'Hips'). We will kinematically drive this before IK solves!")]
    [SerializeField] private Transform actualHipsRoot;

    private float _initialHipHeightOffset;
    private float _initialActualHipsHeightOffset;
    public Transform Hips => hipTarget;
    public Transform Head => head;
    public Transform LeftFootTarget => leftFootTarget;
    public string FloorTag => floorTag;

    private Sequence _leftHandSeq;
    private Sequence _rightHandSeq;
    private Sequence _hipsSeq;

    private void Start()
    {
        // Calculate the exact distance the hips rest pose is above the feet
        // This keeps the character standing naturally when we dynamically follow the feet downwards
        if (hipRest != null && leftFootTarget != null && rightFootTarget != null)
        {
            // Offsets are captured from the starting pose; later frames place the hips this far
            // above the average foot height.
            float feetY = (leftFootTarget.position.y + rightFootTarget.position.y) * 0.5f;
            _initialHipHeightOffset = hipRest.position.y - feetY;
        }

        // Calculate the distance the ACTUAL skeleton root is above the feet
        if (actualHipsRoot != null && leftFootTarget != null && rightFootTarget != null)
        {
            float feetY = (leftFootTarget.position.y + rightFootTarget.position.y) * 0.5f;
            _initialActualHipsHeightOffset = actualHipsRoot.position.y - feetY;
        }
    }

    /// <summary>
    /// Runs in Update so the skeleton root is placed before the rig solves IK later in the frame.
    /// </summary>
    private void Update()
    {
        // 1. PRE-IK KINEMATIC DRIVER
        // Place the actual skeleton root (Hips) above the center of the feet.
        if (actualHipsRoot != null && leftFootTarget != null && rightFootTarget != null)
        {
            Vector3 feetCenter = (leftFootTarget.position + rightFootTarget.position) * 0.5f;
            actualHipsRoot.position = new Vector3(feetCenter.x, feetCenter.y + _initialActualHipsHeightOffset, feetCenter.z);
        }
    }

    private void LateUpdate()
    {
        // 2. GHOST TARGET SYNC
        // Keep the hip rest pose above the center of the feet.
        
        if (leftFootTarget != null && rightFootTarget != null && hipRest != null)
        {
            Vector3 feetCenter = (leftFootTarget.position + rightFootTarget.position) * 0.5f;
            hipRest.position = new Vector3(feetCenter.x, feetCenter.y + _initialHipHeightOffset, feetCenter.z);

            if (matchHipRotationToFeet)
            {
                // With feet 0.3 apart along +X, the cross with up gives forward along -Z, facing
                // the hips perpendicular to the stance line.
                Vector3 footVector = rightFootTarget.position - leftFootTarget.position;
                footVector.y = 0; // Ensure hips stay level on the XZ plane
                // Skips rotation when the feet nearly overlap, since LookRotation of a near-zero
                // direction is undefined.
                if (footVector.sqrMagnitude > 0.001f)
                {
                    // The cross product of a rightward vector and the UP vector gives a forward vector!
                    Vector3 forward = Vector3.Cross(footVector, Vector3.up).normalized;
                    hipRest.rotation = Quaternion.LookRotation(forward, Vector3.up);
                }
            }
        }
    }

    public void LookAt(Vector3 position)
    {
        lookAtTarget.position = position;
    }

    public void StepFoot(bool isLeft, Vector3 targetPosition)
    {
        // Casts from 5 units above the target down 10 units, so a floor within 5 units above or
        // below is found.
        RaycastHit[] hits = Physics.RaycastAll(new Ray(targetPosition + Vector3.up * 5f, Vector3.down), 10f);
        // RaycastAll returns hits in no fixed order, so they are sorted to take the nearest floor.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        foreach (var hit in hits)
        {
            // Skips this boxer's own colliders so a foot never lands on its own body.
            if (hit.collider.transform.IsChildOf(this.transform)) continue;
            
            if (string.IsNullOrEmpty(floorTag) || hit.collider.CompareTag(floorTag))
            {
                targetPosition = hit.point;
                break;
            }
        }

        // If no floor is hit the raw target position is used unchanged.
        _StepFoot(isLeft, targetPosition);
    }
    
    private void _StepFoot(bool isLeft, Vector3 targetPosition)
    {
        Transform footTarget = isLeft ? leftFootTarget : rightFootTarget;
        if (footTarget == null) return;

        Vector3 start = footTarget.position;
        Vector3 end = targetPosition;
        
        // Cancels any step in flight on this foot so two tweens never fight over its position.
        footTarget.DOKill();
        
        float progress = 0f;
        // Tweens a 0 to 1 progress value; with stepArcHeight 0.3 the foot peaks 0.3 above the
        // straight path at the midpoint and lands on end exactly.
        DOTween.To(() => progress, x => {
            progress = x;
            
            // Critical Math: Linearly interpolate X and Z, but DO NOT blindly lerp Y.
            // Otherwise, the artificial path will sag through the floor.
            float currentX = Mathf.Lerp(start.x, end.x, progress);
            float currentZ = Mathf.Lerp(start.z, end.z, progress);
            
            // Linearly interpolate the flat vertical distance between Start and End (handles slopes/stairs perfectly)
            float linearY = Mathf.Lerp(start.y, end.y, progress);
            
            // Apply a parabolic sine wave on top of the linear path so the foot pops up and down beautifully.
            // Sine(pi * progress) rises to 1 at middle, and falls back to 0 at end (lands exactly flush).
            float arc = Mathf.Sin(progress * Mathf.PI) * stepArcHeight;
            
            footTarget.position = new Vector3(currentX, linearY + arc, currentZ);
        }, 1f, stepDuration)
        .SetEase(stepEase)
        .SetTarget(footTarget);
    }

    public void PunchRight(Vector3? position = null, Quaternion? rotation = null) => Punch(false, position, rotation);
    public void PunchLeft(Vector3? position = null, Quaternion? rotation = null) => Punch(true, position, rotation);

    public void Punch(
        bool isLeft,
        Vector3? position = null,
        Quaternion? rotation = null)
    {
        // Without an explicit target the hand uses its punch pose; a given position still falls
        // back to the pose rotation.
        Vector3 pos = position ?? (isLeft ? leftHandPunch.position : rightHandPunch.position);
        Quaternion rot = rotation ?? (isLeft ? leftHandPunch.rotation : rightHandPunch.rotation);

        StartPunchSequence(
            isLeft ? leftHandTarget : rightHandTarget,
            isLeft ? leftHandRest : rightHandRest,
            pos,
            rot,
            isLeft ? hipLeftPunch : hipRightPunch);
    }

    private void StartPunchSequence(
        Transform hand,
        Transform handRest,
        Vector3 handPunchPos,
        Quaternion handPunchRot,
        Transform hipPunch)
    {
        bool isLeft = hand == leftHandTarget;

        // Only the same hand's sequence is cut, so a left and right punch can overlap, while the
        // hips always follow the latest punch.
        if (isLeft && _leftHandSeq != null && _leftHandSeq.IsActive())
            _leftHandSeq.Kill();
        else if (!isLeft && _rightHandSeq != null && _rightHandSeq.IsActive())
            _rightHandSeq.Kill();

        if (_hipsSeq != null && _hipsSeq.IsActive())
            _hipsSeq.Kill();

        // Let the ragdoll system know we are swinging so it doesn't fight our IK
        var ragdoll = GetComponentInParent<BoxerRagdoll>();
        if (ragdoll) ragdoll.SetPunching(isLeft, true);

        Sequence handSeq = DOTween.Sequence();
        if (isLeft) _leftHandSeq = handSeq;
        else _rightHandSeq = handSeq;

        AddMotionToSequence(handSeq, hand, handRest, handPunchPos, handPunchRot);

        _hipsSeq = DOTween.Sequence();
        AddMotionToSequence(_hipsSeq, hipTarget, hipRest, hipPunch.position, hipPunch.rotation);

        handSeq.OnComplete(() => 
        {
            if (ragdoll) ragdoll.SetPunching(isLeft, false);
        });

        // Killing an old sequence for a new punch would otherwise release the punching flag while
        // the new tween still moves the hand.
        handSeq.OnKill(() => 
        {
            // Only let go of the ragdoll if the hand is no longer being tweened
            if (ragdoll && !DOTween.IsTweening(hand, false))
            {
                ragdoll.SetPunching(isLeft, false);
            }
        });
    }

    private void AddMotionToSequence(Sequence seq, Transform target, Transform rest, Vector3 punchPos, Quaternion punchRot)
    {
        if (target == null || rest == null) return;

        // Each motion goes out for punchDuration then returns to rest over returnDuration;
        // defaults give 0.1 plus 0.2, so 0.3 total.
        seq.Insert(0f, target.DOMove(punchPos, punchDuration).SetEase(punchEase));
        seq.Insert(0f, target.DORotateQuaternion(punchRot, punchDuration).SetEase(punchEase));
        // Rest pose is read when the punch starts, so rest moving during the punch is not
        // followed.
        seq.Insert(punchDuration, target.DOMove(rest.position, returnDuration).SetEase(returnEase));
        seq.Insert(punchDuration, target.DORotateQuaternion(rest.rotation, returnDuration).SetEase(returnEase));
    }
}
