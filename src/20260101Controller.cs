/*
 * Stages a scripted 2D scene driven by mouse clicks and Yarn dialogue commands. A left click
 * inside clickableArea walks joseph toward the clicked point, and mary follows to a jittered spot
 * just behind it after maryDelay until isPicking is set; while any dialogue runs, Update kills
 * both walks every frame. Each YarnCommand is a static wrapper that finds the scene's controller
 * and returns one of its coroutines: shaking the tree and dropping cherries, crossfading into the
 * angel's descent, raising the curtain, or fading to black.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using torrirex.common;
using Yarn.Unity;

public class _20260101Controller : MonoBehaviour
{
    public float angelDuration = 5f;
    /// <summary>
    /// angle and interval are copied into the StepWobble of a moving character on every
    /// MoveCharacter call.
    /// </summary>
    public float angle = 5f;
    public float interval = 0.5f;
    /// <summary>
    /// Read as units per second, because the walk tween is speed-based.
    /// </summary>
    public float moveSpeed = 5f;
    public bool stopMotionMovement = true;
    /// <summary>
    /// mary stops this far left of joseph's target, with vertical jitter of up to plus or minus
    /// maryRandomY.
    /// </summary>
    public float maryOffset = 0.5f;
    public float maryDelay = 0.1f;
    public float maryRandomY = 0.5f;

    /// <summary>
    /// Each tree offset holds this many seconds, so one right-left swing takes twice as long.
    /// </summary>
    public float shakeInterval = 0.1f;
    
    public float cherryFallDuration = 1f;

    public float shakeOffset = 0.03f;

    public float shakeDuration = 3f;

    public float josephRemorseDuration = 3f;

    public float angelCrossfadeDuration = 2f;

    public float curtainRaiseDuration = 2f;

    public float fadeDuration = 60f;

    public AudioSource music;
    public AudioSource angelMusic;
    public DialogueRunner dialogueRunner;
    public Camera camera;
    public Transform joseph;
    public Transform mary;
    public Sprite loneDonkeySprite;
    public Transform cherryTree;
    public Transform cherries;
    public Transform cherriesDestinationPos;
    public Transform angel;
    public Transform angelStartPos;
    public GameObject maryPickingObj;
    public RectTransform clickableArea;
    public RectTransform curtain;
    /// <summary>
    /// Once CherryTreeSequence sets this, clicks move only joseph; nothing here clears it.
    /// </summary>
    bool isPicking = false;
    /// <summary>
    /// Hold each character's current walk tween so that a new click or a running dialogue can kill
    /// it.
    /// </summary>
    TweenCollection josephAnimation;
    TweenCollection maryAnimation;
    public Image fadeout;

    // Start is called before the first frame update
    void Start()
    {
        josephAnimation = new TweenCollection();
        maryAnimation = new TweenCollection();
    }

    // Update is called once per frame
    void Update()
    {
        if(dialogueRunner.IsDialogueRunning)
        {
            // Killing fires each tween's OnKill, which stops the wobble, so the characters halt
            // mid-walk.
            josephAnimation.KillAll();
            maryAnimation.KillAll();
            return;
        }
        if(Input.GetMouseButtonDown(0))
        {
            if(!RectTransformUtility.RectangleContainsScreenPoint(clickableArea, Input.mousePosition, camera)) return;
            var targetPos = camera.ScreenToWorldPoint(Input.mousePosition);
            // Flattened to z 0 so the characters stay on their plane instead of taking the
            // camera's depth.
            targetPos.z=0;
            // Targets at or left of joseph are ignored, so clicks only ever send him rightward.
            if(targetPos.x <= joseph.position.x) return;
            MoveCharacter(joseph, targetPos, ref josephAnimation);
            if(!isPicking) 
                this.DoAfterSeconds(maryDelay, () => {
                    // Example: target (4, 1, 0) with offset 0.5 and jitter 0.5 gives x 3.5 and a y
                    // anywhere from 0.5 to 1.5.
                    var maryTarget = targetPos + maryOffset * Vector3.left + UnityEngine.Random.Range(-maryRandomY, maryRandomY) * Vector3.up;
                    MoveCharacter(mary, maryTarget, ref maryAnimation);
                });
        }
    }

    void MoveCharacter(Transform t, Vector3 target, ref TweenCollection tw)
    {
        tw.KillAll();
        tw.Clear();
        var wobble = t.GetComponent<torrirex.common.StepWobble>();
        if(wobble == null)
        {
            wobble = t.gameObject.AddComponent<StepWobble>();
        }
        wobble.angle = angle;
        wobble.interval = interval;
        wobble.StartAnimating();
        // With SetSpeedBased the second argument is a speed, so a 10-unit walk at moveSpeed 5
        // lasts 2 seconds.
        var tween = t.DOMove(target, moveSpeed).SetSpeedBased().SetEase(Ease.Linear).OnComplete(
            () => {
                wobble.StopAnimating();
            }
        ).OnKill(
                () => {
                    wobble.StopAnimating();
                }
            );
        tw.Add(tween);
    }

    [YarnCommand("CherryTreeSequence")]
    public static IEnumerator CherryTreeSequence_Static() {
        // Yarn runs the returned IEnumerator as a coroutine on the first controller found.
        return FindObjectOfType<_20260101Controller>().CherryTreeSequence();
    }

    public IEnumerator CherryTreeSequence()
    {
        var initialPos = cherryTree.localPosition;
        Sequence shake = DOTween.Sequence();
            // Loops forever, alternating right and left offsets; SetLink kills it along with the
            // tree, and OnKill puts the tree back at initialPos.
            shake.AppendInterval(shakeInterval)
                 .AppendCallback(() => cherryTree.localPosition = initialPos + Vector3.right * shakeOffset)
                 .AppendInterval(shakeInterval)
                 .AppendCallback(() => cherryTree.localPosition = initialPos + Vector3.left * shakeOffset)
                 .SetLoops(-1)
                 .SetLink(cherryTree.gameObject)
                 .OnKill(() => cherryTree.localPosition = initialPos);
            
        yield return new WaitForSeconds(shakeDuration);
        shake.Kill();
        cherries.gameObject.SetActive(true);
        // Waits until the cherries reach cherriesDestinationPos before the half-second pause.
        yield return cherries.DOMove(cherriesDestinationPos.position, cherryFallDuration).SetEase(Ease.Linear).WaitForCompletion();
        yield return new WaitForSeconds(0.5f);
        mary.GetComponent<SpriteRenderer>().sprite = loneDonkeySprite;
        maryPickingObj.SetActive(true);
        isPicking = true;
        // Not awaited: the coroutine ends here, and the dialogue starts josephRemorseDuration
        // seconds later.
        this.DoAfterSeconds(josephRemorseDuration, () => dialogueRunner.StartDialogue("Joseph"));
    }

    [YarnCommand("AngelSequence")]
    public static IEnumerator AngelSequence_Static() {
        return FindObjectOfType<_20260101Controller>().AngelSequence();
    }

    public IEnumerator AngelSequence()
    {
        // Music fades fully out before angelMusic starts, so the two tracks never overlap.
        yield return music.DOFade(0, angelCrossfadeDuration).SetEase(Ease.Linear).WaitForCompletion();
        angelMusic.Play();
        // The angel's placed position is the destination; it is moved to angelStartPos and tweened
        // back.
        var target = angel.position;
        angel.position = angelStartPos.position;
        angel.gameObject.SetActive(true);
        yield return angel.DOMove(target, angelDuration).SetEase(Ease.Linear).WaitForCompletion();
    }

    [YarnCommand("AfterIntroSequence")]
    public static IEnumerator AfterIntroSequence_Static() {
        return FindObjectOfType<_20260101Controller>().AfterIntroSequence();
    }

    public IEnumerator AfterIntroSequence()
    {
        yield return curtain.DOLocalMoveY(200, curtainRaiseDuration).SetEase(Ease.Linear).WaitForCompletion();
        // Music starts one second after the curtain finishes, after the coroutine has already
        // ended.
        this.DoAfterSeconds(1, () => music.Play());
    }

    [YarnCommand("EndSequence")]
    public static IEnumerator EndSequence_Static() {
        return FindObjectOfType<_20260101Controller>().EndSequence();
    }

    public IEnumerator EndSequence()
    {
        // The fade is not awaited; the coroutine ends after one frame while the slow-starting
        // InQuart fade runs for fadeDuration.
        fadeout.DOFade(1, fadeDuration).SetEase(Ease.InQuart);
        yield return null;
    }

}

/// <summary>
/// KillAll leaves tweens in the set and Clear only forgets them, so callers kill before clearing.
/// </summary>
public class TweenCollection {
    HashSet<Tween> tweens = new();

    public void Add(Tween tween) => tweens.Add(tween);
    public void Clear() => tweens.Clear();

    public void KillAll() {
        foreach(var tween in tweens) tween.Kill();
    }
}
