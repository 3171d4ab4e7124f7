using System.Collections;
using torrirex.common;
using UnityAtoms.BaseAtoms;
using UnityEngine;

/// <summary>
/// Runs the forest snake rounds. A round reseeds the <see cref="MultiStreamRandomHost"/>, puts every snake back in the
/// rest pose captured at Start, zeroes the score, turns <see cref="ForestSnakeSessionState.GameplayActive"/> on, has
/// the <see cref="GemSpawner"/> spawn a gem and drops <see cref="FallingSword"/>s over the sword area. A sword touching
/// a snake bone (<see cref="NotifySwordHit"/>) ends the round; the next one starts after <see cref="restartDelay"/>.
/// </summary>
public class SnakeGameOverDirector : MonoBehaviour
{
    public static SnakeGameOverDirector Instance { get; private set; }

    public GemSpawner gemSpawner;
    [Tooltip("Shared random host; found in the scene if not assigned.")]
    public MultiStreamRandomHost rngHost;
    public IntVariable score;
    [Tooltip("Master seed given to the random host at the start of every round, so each round replays the same world.")]
    public int seed = 12345;

    [Header("Swords")]
    public FallingSword swordPrefab;
    [Tooltip("Swords appear at a random XZ inside this box, on its top face.")]
    public BoxCollider swordArea;
    [Min(0.05f)] public float swordIntervalMin = 1f;
    [Min(0.05f)] public float swordIntervalMax = 2.5f;

    [Tooltip("Seconds from the end of a round to the start of the next.")]
    [Min(0f)] public float restartDelay = 2f;

    private const int SwordRngStreamSalt = 771246013;

    private SnakeController[] _kinematicSnakes = System.Array.Empty<SnakeController>();
    private SnakePhysicsController[] _physicsSnakes = System.Array.Empty<SnakePhysicsController>();
    private int _round;
    private Coroutine _restart;

    private void Awake()
    {
        Instance = this;
        if (rngHost == null)
            rngHost = FindFirstObjectByType<MultiStreamRandomHost>();
    }

    private void OnDestroy()
    {
        if (Instance != this) return;
        Instance = null;
        // No director, no round: locomotion must not carry on by itself.
        ForestSnakeSessionState.GameplayActive = false;
    }

    private void Start()
    {
        // Every snake has resolved its bones by now (Awake / OnEnable), so this pose is the one each round returns to.
        _kinematicSnakes = FindObjectsByType<SnakeController>(FindObjectsSortMode.None);
        _physicsSnakes = FindObjectsByType<SnakePhysicsController>(FindObjectsSortMode.None);
        foreach (var snake in _kinematicSnakes) snake.CaptureRestPose();
        foreach (var snake in _physicsSnakes) snake.CaptureRestPose();

        StartRound();
    }

    private void StartRound()
    {
        _restart = null;
        _round++;
        // The same seed every round, so gems and swords come in the same places and order each time.
        if (rngHost != null)
            rngHost.Reset(seed);

        foreach (var snake in _kinematicSnakes)
        {
            if (snake == null) continue;
            snake.RestoreRestPose();
            snake.SetMovementFrozen(false);
        }
        foreach (var snake in _physicsSnakes)
        {
            if (snake == null) continue;
            snake.RestoreRestPose();
            snake.SetMovementFrozen(false);
        }

        if (score != null)
            score.Value = 0;

        // The spawner only spawns while the session is active, so the flag goes on first.
        ForestSnakeSessionState.GameplayActive = true;
        if (gemSpawner != null)
            gemSpawner.EnsureGemSpawnedNow();

        if (swordPrefab != null && swordArea != null)
            StartCoroutine(DropSwords(_round));
    }

    /// <summary>Called once by the first sword touching a snake bone; ends the round.</summary>
    public void NotifySwordHit(Vector3 worldHit, SnakeController kinematicSnake, SnakePhysicsController physicsSnake)
    {
        // Swords still falling after the round ended can touch the frozen snake; only the first hit of a round counts.
        if (!ForestSnakeSessionState.GameplayActive) return;
        ForestSnakeSessionState.GameplayActive = false;

        foreach (var snake in _kinematicSnakes)
            if (snake != null) snake.SetMovementFrozen(true);
        foreach (var snake in _physicsSnakes)
            if (snake != null) snake.SetMovementFrozen(true);

        if (gemSpawner != null)
            gemSpawner.DespawnActiveGem();

        var hitSnake = kinematicSnake != null ? kinematicSnake.name : physicsSnake != null ? physicsSnake.name : "snake";
        Debug.Log($"SnakeGameOverDirector: sword hit {hitSnake} at {worldHit}; next round in {restartDelay:F1} s.", this);

        if (_restart == null)
            _restart = StartCoroutine(RestartAfterDelay());
    }

    private IEnumerator RestartAfterDelay()
    {
        yield return new WaitForSeconds(restartDelay);
        StartRound();
    }

    private IEnumerator DropSwords(int round)
    {
        // Each round runs its own loop; one left over from an ended round stops at its next wake.
        while (ForestSnakeSessionState.GameplayActive && round == _round)
        {
            // Intervals and positions come from the director's own stream, so gem picks do not shift them.
            var rng = SwordStream();
            yield return new WaitForSeconds(rng.Range(swordIntervalMin, swordIntervalMax));
            if (!ForestSnakeSessionState.GameplayActive || round != _round || swordArea == null) yield break;

            rng = SwordStream();
            var c = swordArea.center;
            var s = swordArea.size;
            var local = new Vector3(
                c.x + rng.Range(-0.5f, 0.5f) * s.x,
                c.y + 0.5f * s.y,
                c.z + rng.Range(-0.5f, 0.5f) * s.z);
            Instantiate(swordPrefab, swordArea.transform.TransformPoint(local), swordPrefab.transform.rotation);
        }
    }

    private MultiStreamRandomHost.RngStream SwordStream()
    {
        if (rngHost == null)
            throw new System.InvalidOperationException(
                "Forest snake: add a MultiStreamRandomHost to the scene for SnakeGameOverDirector.");
        return rngHost.RequestStream(SwordRngStreamSalt);
    }
}
