/*
 * Animates an on-screen controller model from live input: the thumbstick tilts with the Horizontal
 * and Vertical axes, and two buttons sink while their keys are held. Each frame every part eases
 * toward its target with SmoothDamp, whose velocities persist in fields between frames; unassigned
 * parts are skipped.
 */
using UnityEngine;

public class TVDemoControllerController : MonoBehaviour
{
    [Header("Thumbstick Settings")]
    public Transform thumbstick;
    [SerializeField] public float maxRotationAngle = 15f;
    public float thumbstickSpeed = 5f;

    [Header("Button Settings")]
    public Transform buttonA;
    public Transform buttonB;
    [SerializeField] public float buttonPressDepth = 0.1f;
    public float buttonPressSpeed = 5f;

    [Header("Input Settings")]
    [SerializeField] public KeyCode buttonAKey = KeyCode.A;
    [SerializeField] public KeyCode buttonBKey = KeyCode.S;

    /// <summary>
    /// Rest poses captured in Start; every target is measured from these.
    /// </summary>
    private Quaternion thumbstickInitialRotation;
    private Vector3 buttonAInitialPosition;
    private Vector3 buttonBInitialPosition;

    /// <summary>
    /// SmoothDamp carries these between frames; the smooth time is 1/speed, so a speed of 5 eases
    /// over about 0.2 seconds.
    /// </summary>
    private Vector3 thumbstickRotationVelocity;
    private Vector3 buttonAVelocity;
    private Vector3 buttonBVelocity;

    private void Start()
    {
        if (thumbstick != null)
        {
            thumbstickInitialRotation = thumbstick.localRotation;
        }

        if (buttonA != null)
        {
            buttonAInitialPosition = buttonA.localPosition;
        }

        if (buttonB != null)
        {
            buttonBInitialPosition = buttonB.localPosition;
        }
    }

    private void Update()
    {
        HandleThumbstickInput();
        HandleButtonInput();
    }

    private void HandleThumbstickInput()
    {
        if (thumbstick == null) return;

        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");

        // At the default angle, full up on Vertical targets x +15 degrees and full right on
        // Horizontal targets z -15; y always targets 0.
        Vector3 targetRotation = new Vector3(vertical * maxRotationAngle, 0f, -horizontal * maxRotationAngle);
        
        // Get current local rotation
        Vector3 currentRotation = thumbstick.localRotation.eulerAngles;
        
        // Normalize angles to -180 to 180 range for smooth interpolation
        currentRotation.x = NormalizeAngle(currentRotation.x);
        // eulerAngles come back in 0 to 360, so a tilt of 350 must read as -10 for SmoothDamp to
        // move toward -15 instead of sweeping the long way round.
        currentRotation.y = NormalizeAngle(currentRotation.y);
        currentRotation.z = NormalizeAngle(currentRotation.z);
        
        // Smoothly damp towards target
        Vector3 newRotation = Vector3.SmoothDamp(currentRotation, targetRotation, ref thumbstickRotationVelocity, 1f / thumbstickSpeed);
        
        thumbstick.localRotation = Quaternion.Euler(newRotation);
    }

    /// <summary>
    /// Wraps the angle into -180 to 180 by whole turns, for example 540 becomes 180 and -200
    /// becomes 160.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        while (angle > 180f) angle -= 360f;
        while (angle < -180f) angle += 360f;
        return angle;
    }

    private void HandleButtonInput()
    {
        if (buttonA != null)
        {
            Vector3 targetPosition = buttonAInitialPosition;
            if (Input.GetKey(buttonAKey))
            {
                // While the key is held, the target sits buttonPressDepth lower on local y; on
                // release it returns to rest.
                targetPosition -= new Vector3(0f, buttonPressDepth, 0f);
            }

            buttonA.localPosition = Vector3.SmoothDamp(buttonA.localPosition, targetPosition, ref buttonAVelocity, 1f / buttonPressSpeed);
        }

        if (buttonB != null)
        {
            Vector3 targetPosition = buttonBInitialPosition;
            if (Input.GetKey(buttonBKey))
            {
                targetPosition -= new Vector3(0f, buttonPressDepth, 0f);
            }

            buttonB.localPosition = Vector3.SmoothDamp(buttonB.localPosition, targetPosition, ref buttonBVelocity, 1f / buttonPressSpeed);
        }
    }
}
