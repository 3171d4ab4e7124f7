/*
 * Drives a BoxerController either from mouse and key input or from a coroutine loop that OnEnable
 * starts. Each loop cycle points the head at the opponent, waits a random delay, then either
 * throws a random punch when the opponent is close enough or takes a footwork step toward the
 * opponent. Steps alternate feet through _lastStepWasLeft, and their target height comes from the
 * floor level captured in Start. When the AI is switched off or a controller is missing, the loop
 * just idles without ending.
 */
using UnityEngine;
using System.Collections;

public class BoxerBrain : MonoBehaviour
{
    [Header("Brain Settings")]
    public bool enableAI = true;
    public bool enableDebugControls = true;

    public BoxerController controller;
    public BoxerController opponent;

    public float minActionInterval = 0.5f;
    public float maxActionInterval = 1f;

    [Header("Movement (Boxing Shuffle)")]
    public float punchRange = 1f;
    /// <summary>
    /// Bounds for the random length of the shuffle vector. The vector's direction comes from a
    /// point inside the unit circle, so its length never exceeds stepRange.y.
    /// </summary>
    public Vector2 stepRange = new Vector2(0.2f, 0.4f);
    /// <summary>
    /// Bounds for the sideways offset that puts the moving foot to its own side of the hips.
    /// </summary>
    public Vector2 stanceWidth = new Vector2(0.12f, 0.22f);
    [Range(0f, 1f)]
    public float forwardBias = 0.6f;
    [Range(0f, 1f)]
    public float aggressionPunchChance = 0.6f;
    
    [Header("Timing & Speed")]
    public float idleInterval = 0.5f;

    private bool _lastStepWasLeft;
    /// <summary>
    /// Read once from the left foot target. It sets the height of every AI step target before
    /// StepFoot raycasts down onto the floor.
    /// </summary>
    private float _floorY;

    /// <summary>
    /// Dereferences controller. BrainLoop uses it only after checking that controller is not null.
    /// </summary>
    private Transform hips => controller.Hips;

    void Awake()
    {
        if (controller == null)
            controller = GetComponent<BoxerController>();
    }

    void Start()
    {
        if (controller != null && controller.LeftFootTarget != null)
        {
            _floorY = controller.LeftFootTarget.position.y;
        }
    }

    void OnEnable()
    {
        StartCoroutine(BrainLoop());
    }

    void Update()
    {
        if (!enableDebugControls || controller == null) return;

        // --- Manual Debug Controls ---
        if (Input.GetMouseButtonDown(0)) TryStepToMouse(true); // Left step
        if (Input.GetMouseButtonDown(1)) TryStepToMouse(false); // Right step

        if (Input.GetKeyDown(KeyCode.A))
        {
            // Aim punch at opponent's head for testing
            controller.PunchLeft(opponent.Head.position);
        }
        if (Input.GetKeyDown(KeyCode.S))
        {
            controller.PunchRight(opponent.Head.position);
        }
    }

    private void TryStepToMouse(bool isLeft)
    {
        if (Camera.main == null) return;
        Ray cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Casts up to 100 units. When FloorTag is empty, any collider is accepted as a step
        // target.
        if (Physics.Raycast(cameraRay, out RaycastHit hit, 100f))
        {
            // Optional: Only step to walkable surfaces if you are using colliders on your floors
            if (string.IsNullOrEmpty(controller.FloorTag) || hit.collider.CompareTag(controller.FloorTag)) 
            {
                controller.StepFoot(isLeft, hit.point);
            }
        }
    }

    IEnumerator BrainLoop()
    {
        while (true)
        {
            // Polls again every idleInterval seconds, so assigning the missing references later
            // resumes the AI without restarting the coroutine.
            if (!enableAI || controller == null || opponent == null)
            {
                yield return new WaitForSeconds(idleInterval);
                continue;
            }

            // 1. Digest state: Look at opponent's head
            controller.LookAt(opponent.Head.position);

            // 2. Hips / Character root movements
            Transform opponentT = opponent.Hips;
            float decisionDelay = UnityEngine.Random.Range(minActionInterval, maxActionInterval);
            
            yield return new WaitForSeconds(decisionDelay);

            // Measured from this object's origin to the opponent's hips in full 3D.
            float distance = Vector3.Distance(transform.position, opponentT.position);
            bool inRange = distance < punchRange;

            // For example, with punchRange 1, a distance of 0.8 and aggression 0.6, a punch
            // follows 60% of the time; otherwise the boxer steps.
            if (inRange && UnityEngine.Random.value < aggressionPunchChance)
            {
                // Random combo or single jab
                if (UnityEngine.Random.value < 0.5f) controller.PunchLeft();
                else controller.PunchRight();
            }
            else
            {
                // Boxing Step / Relocate (Footwork)
                _lastStepWasLeft = !_lastStepWasLeft;
                float stepToUse = UnityEngine.Random.Range(stanceWidth.x, stanceWidth.y);
                float offset = _lastStepWasLeft ? -stepToUse : stepToUse;

                // Flattened direction to the opponent. If both are at the same XZ point, this
                // becomes zero and the step loses its forward and sideways parts.
                Vector3 forward = Vector3.ProjectOnPlane(opponentT.position - transform.position, Vector3.up).normalized;
                Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;

                // Example with stepRange (0.2, 0.4) and forwardBias 0.6: sideShuffle.y lies in
                // [-0.4, 0.4], so the forward move lies in [0.2, 1.0].
                Vector2 sideShuffle = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(stepRange.x, stepRange.y);
                Vector3 moveOffset = (right * sideShuffle.x) + (forward * (sideShuffle.y + forwardBias));
                Vector3 stanceOffset = right * offset;
                
                // Built from the hips' XZ at floor height. A left step with a stance of 0.15 lands
                // 0.15 to the left, plus the shuffle.
                Vector3 targetPos = new Vector3(hips.position.x, _floorY, hips.position.z) + moveOffset + stanceOffset;

                controller.StepFoot(_lastStepWasLeft, targetPos);
            }
        }
    }
}
