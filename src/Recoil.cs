/*
 * Plays a short kick-and-return on this object's local position, and optionally its rotation, each
 * time Trigger is called. The rest pose is captured once in Start; every Trigger kills the running
 * sequence, snaps back to that pose and builds a fresh DOTween sequence, so rapid triggers restart
 * the kick instead of stacking offsets.
 */
using UnityEngine;
using DG.Tweening;

public class Recoil : MonoBehaviour
{
    /// <summary>
    /// The offset added to the rest position at the peak of the kick.
    /// </summary>
    [Header("Recoil Settings")]
    [Tooltip("How far to recoil (in local space)")]
    public Vector3 recoilAmount = new Vector3(0f, -0.1f, 0f);
    
    [Tooltip("Duration of the recoil kick")]
    public float recoilDuration = 0.1f;
    
    [Tooltip("Duration to return to original position")]
    public float returnDuration = 0.3f;
    
    [Header("Rotation Recoil (Optional)")]
    [Tooltip("Enable rotation recoil")]
    public bool useRotationRecoil = false;
    
    [Tooltip("Rotation recoil amount (in degrees)")]
    public Vector3 rotationRecoilAmount = new Vector3(-5f, 0f, 0f);
    
    [Header("Easing")]
    [Tooltip("Ease type for recoil kick")]
    public Ease recoilEase = Ease.OutQuad;
    
    [Tooltip("Ease type for return")]
    public Ease returnEase = Ease.OutQuad;
    
    [Header("Randomization")]
    [Tooltip("Add random variation to recoil")]
    public bool randomizeRecoil = false;
    
    [Tooltip("Random variation amount (0-1, multiplies recoil amount)")]
    [Range(0f, 1f)]
    public float randomVariation = 0.2f;

    private Vector3 originalPosition;
    private Quaternion originalRotation;
    /// <summary>
    /// Held so that a new Trigger, OnDisable or OnDestroy can kill an unfinished kick.
    /// </summary>
    private Sequence currentRecoilSequence;

    void Start()
    {
        // Captured once; any other change to the local pose is overwritten by the next Trigger.
        originalPosition = transform.localPosition;
        originalRotation = transform.localRotation;
    }

    // Public method that can be hooked to Rapid Fire's OnEnable event
    public void Trigger()
    {
        // Kill any existing recoil
        if (currentRecoilSequence != null && currentRecoilSequence.IsActive())
        {
            currentRecoilSequence.Kill();
        }

        // Apply randomization if enabled
        Vector3 finalRecoil = recoilAmount;
        if (randomizeRecoil)
        {
            float randomX = Random.Range(-randomVariation, randomVariation);
            float randomY = Random.Range(-randomVariation, randomVariation);
            float randomZ = Random.Range(-randomVariation, randomVariation);
            // Example: recoilAmount y -0.1 with variation 0.2 gives a peak y between -0.12 and
            // -0.08; axes that are zero stay zero.
            finalRecoil += new Vector3(
                recoilAmount.x * randomX,
                recoilAmount.y * randomY,
                recoilAmount.z * randomZ
            );
        }

        // Reset to original position before starting
        transform.localPosition = originalPosition;
        // Resetting first means a kick cut off midway does not shift the starting point of the
        // next one.
        transform.localRotation = originalRotation;

        // Create sequence
        currentRecoilSequence = DOTween.Sequence();

        // Recoil kick (move back)
        currentRecoilSequence.Append(
            transform.DOLocalMove(originalPosition + finalRecoil, recoilDuration)
                .SetEase(recoilEase)
        );

        // Return to original position
        currentRecoilSequence.Append(
            transform.DOLocalMove(originalPosition, returnDuration)
                .SetEase(returnEase)
        );

        // Optional rotation recoil
        if (useRotationRecoil)
        {
            // The rotation tweens are inserted at 0 and at recoilDuration, so they run alongside
            // the position tweens rather than after them.
            Vector3 finalRotationRecoil = rotationRecoilAmount;
            
            // Apply randomization to rotation too
            if (randomizeRecoil)
            {
                // Each rotation axis gains a random amount within plus or minus randomVariation
                // times that axis's base value.
                finalRotationRecoil += new Vector3(
                    Random.Range(-rotationRecoilAmount.x * randomVariation, rotationRecoilAmount.x * randomVariation),
                    Random.Range(-rotationRecoilAmount.y * randomVariation, rotationRecoilAmount.y * randomVariation),
                    Random.Range(-rotationRecoilAmount.z * randomVariation, rotationRecoilAmount.z * randomVariation)
                );
            }

            // Recoil kick rotation
            currentRecoilSequence.Insert(0f,
                transform.DOLocalRotate(originalRotation.eulerAngles + finalRotationRecoil, recoilDuration)
                    .SetEase(recoilEase)
            );

            // Return rotation
            currentRecoilSequence.Insert(recoilDuration,
                transform.DOLocalRotate(originalRotation.eulerAngles, returnDuration)
                    .SetEase(returnEase)
            );
        }
    }

    /// <summary>
    /// Killing does not restore the pose, so disabling mid-kick leaves the offset in place until
    /// the next Trigger resets it.
    /// </summary>
    void OnDisable()
    {
        // Kill recoil when disabled
        if (currentRecoilSequence != null && currentRecoilSequence.IsActive())
        {
            currentRecoilSequence.Kill();
        }
    }

    void OnDestroy()
    {
        if (currentRecoilSequence != null && currentRecoilSequence.IsActive())
        {
            currentRecoilSequence.Kill();
        }
    }
}
