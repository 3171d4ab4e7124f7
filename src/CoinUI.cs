using UnityEngine;
using DG.Tweening;
using UnityAtoms;
using UnityAtoms.BaseAtoms;

public class CoinUI : MonoBehaviour
{
    public float slideDuration = 0.5f;
    public float hideDelay = 5f;

    public Vector3 hidePos;
    public IntVariable coinCount;
    

    Vector3 originalPos;
    float hideTimer = 0f;
    Tween currentTween;
    bool isShown = false;

    /// <summary>
    /// Remembers the authored position as the shown spot once, so a later enable, which finds the
    /// panel at hidePos, does not take that for it.
    /// </summary>
    void Awake()
    {
        originalPos = transform.localPosition;
    }

    /// <summary>
    /// Starts hidden.
    /// </summary>
    void OnEnable()
    {
        transform.localPosition = hidePos;
        isShown = false;

        // Subscribe to coin count changes
        coinCount.Changed.Register(OnCoinCountChanged);
    }

    void OnDisable()
    {
        coinCount.Changed.Unregister(OnCoinCountChanged);
    }

    void Update()
    {
        // Count down timer when shown
        if (isShown)
        {
            hideTimer += Time.deltaTime;
            // The timer also counts while the slide-in tween runs, so the total visible time
            // includes slideDuration.
            if (hideTimer >= hideDelay)
            {
                Hide();
            }
        }
    }

    public void Show()
    {
        // Returning early leaves the running tween and timer alone; OnCoinCountChanged resets the
        // timer itself, so repeated changes keep the panel up.
        if (isShown) return;

        // Kill any existing tween
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }

        isShown = true;
        hideTimer = 0f;

        // Slide in with ease
        currentTween = transform.DOLocalMove(originalPos, slideDuration).SetEase(Ease.OutQuad);
    }

    void Hide()
    {
        if (!isShown) return;

        // Kill any existing tween
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }

        isShown = false;
        hideTimer = 0f;

        // Slide out with ease
        currentTween = transform.DOLocalMove(hidePos, slideDuration).SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// Any change, including a decrease, shows the panel and restarts the hide countdown.
    /// </summary>
    void OnCoinCountChanged(int value)
    {
        // Reset timer and show if not already showing
        hideTimer = 0f;
        Show();
    }
}
