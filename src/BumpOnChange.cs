using UnityEngine;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using DG.Tweening;

public class BumpOnChange : MonoBehaviour
{
    [Header("Scale Bump Settings")]
    [Tooltip("How much to scale up (1.0 = no change, 1.2 = 20% larger)")]
    public float bumpScale = 1.2f;
    [Tooltip("Duration to scale up (fast)")]
    public float upDuration = 0.1f;
    [Tooltip("Duration to scale back down (slow)")]
    public float downDuration = 0.5f;

    public IntVariable atom;
    Vector3 originalScale;
    Sequence currentSequence;

    /// <summary>
    /// Captures the resting scale on enable; a bump cut by OnDisable has already been put back.
    /// </summary>
    void OnEnable()
    {
        // Store the original scale
        originalScale = transform.localScale;
        
        // Register to atom change events
        atom.Changed.Register(OnAtomChanged);
    }

    /// <summary>
    /// Must unregister to match OnEnable, or the atom keeps calling back into a disabled or
    /// destroyed object.
    /// </summary>
    void OnDisable()
    {
        // Unregister from atom change events
        atom.Changed.Unregister(OnAtomChanged);
        
        // Stop any running animation when disabled, completing it so the scale is back at rest
        if (currentSequence != null && currentSequence.IsActive())
        {
            currentSequence.Kill(true);
        }
    }

    void OnAtomChanged(int value)
    {
        // Kill any existing animation
        if (currentSequence != null && currentSequence.IsActive())
        {
            currentSequence.Kill();
        }
        
        // Ensure we're at the original scale before starting
        transform.localScale = originalScale;
        
        // Create sequence: scale up fast, then scale down slow
        currentSequence = DOTween.Sequence();
        
        // Scale up (fast)
        currentSequence.Append(transform.DOScale(originalScale * bumpScale, upDuration).SetEase(Ease.OutQuad));
        
        // Scale down (slow)
        currentSequence.Append(transform.DOScale(originalScale, downDuration).SetEase(Ease.InOutQuad));
    }
}
