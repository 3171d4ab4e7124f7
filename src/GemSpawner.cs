/*
 * Keeps one gem at a time inside a box collider's volume while
 * ForestSnakeSessionState.GameplayActive is set. The enabled spawner stores itself in a static
 * field, so a collected gem can call NotifyGemCollected without holding a reference; that clears
 * the tracked gem and spawns a replacement. Positions come from a random stream requested from a
 * MultiStreamRandomHost found in the scene. They are redrawn up to a set number of times until a
 * point lies far enough from the snake head on the XZ plane.
 */
using torrirex.common;
using UnityEngine;

/// <summary>
/// Session spawner: spawns one gem inside the assigned <see cref="BoxCollider"/> when the snake session is active.
/// Position uses <see cref="dv.common.MultiStreamRandomHost"/> <see cref="GemRngStreamSalt"/> (world-only stream). On
/// collect (<see cref="GemCollectable"/>), spawns the next.
/// </summary>
public class GemSpawner : MonoBehaviour
{
    [SerializeField] private BoxCollider bounds;
    [SerializeField] private GameObject gemPrefab;
    [Tooltip("Minimum extra gap beyond head + pickup radii along XZ (world units).")]
    [SerializeField, Min(0f)] private float extraClearanceFromHead = 0.35f;
    [SerializeField, Min(1)] private int maxSpawnAttempts = 48;
    [Tooltip("Used if prefab root has no SphereCollider for pickup.")]
    [SerializeField, Min(0.01f)] private float gemPickupFallbackRadius = 2.2f;

    /// <summary>
    /// Cleared on collection and despawn; while it is set, EnsureGemSpawnedNow does nothing.
    /// </summary>
    private GameObject _activeGem;
    /// <summary>
    /// The most recently enabled spawner; with several spawners only that one receives collection
    /// notices.
    /// </summary>
    private static GemSpawner Active;

    private const int GemRngStreamSalt = 389583534;
    private MultiStreamRandomHost _rngHost;

    private void OnEnable()
    {
        Active = this;
        // Cleared so the host is looked up again on the next spawn after re-enabling.
        _rngHost = null;
    }

    private MultiStreamRandomHost.RngStream GemStream()
    {
        if (_rngHost == null)
            _rngHost = FindFirstObjectByType<MultiStreamRandomHost>();
        if (_rngHost == null)
            throw new System.InvalidOperationException(
                "Forest snake: add dv.common.MultiStreamRandomHost to the scene (see SnakeGameOverDirector).");
        return _rngHost.RequestStream(GemRngStreamSalt);
    }

    private void OnDisable()
    {
        // Clears the static only if it still points here, so disabling an older spawner cannot
        // unhook a newer one.
        if (Active == this) Active = null;
    }

    /// <summary>Destroys the current gem, if any (e.g. run ended).</summary>
    public void DespawnActiveGem()
    {
        if (_activeGem != null)
        {
            Destroy(_activeGem);
            _activeGem = null;
        }
    }

    /// <summary>Spawns a gem now if <see cref="ForestSnakeSessionState.GameplayActive"/> and none exists.</summary>
    public void EnsureGemSpawnedNow()
    {
        if (!ForestSnakeSessionState.GameplayActive
            || bounds == null
            || gemPrefab == null)
            return;
        // Leaves an existing gem alone, whereas SpawnGem would destroy and replace it.
        if (_activeGem == null)
            SpawnGem();
    }

    /// <summary>Called by the pickup after collection; spawns the next gem if the session is still active.</summary>
    public static void NotifyGemCollected()
    {
        if (Active != null)
            Active.OnGemCollectedSpawnNext();
    }

    private void OnGemCollectedSpawnNext()
    {
        // Only the reference is cleared, since the collected gem destroys itself; if the session
        // has ended, no new gem follows.
        _activeGem = null;
        if (ForestSnakeSessionState.GameplayActive)
            SpawnGem();
    }

    private void SpawnGem()
    {
        if (!ForestSnakeSessionState.GameplayActive
            || bounds == null
            || gemPrefab == null)
            return;

        if (_activeGem != null)
        {
            Destroy(_activeGem);
            _activeGem = null;
        }

        Vector3 spawnPos = PickSpawnWorldPosition();
        _activeGem = Instantiate(gemPrefab, spawnPos, Quaternion.identity);
        // Assigning parent keeps the world position, so the gem stays where it was placed and then
        // moves with the spawner.
        _activeGem.transform.parent = this.transform;
    }

    private Vector3 PickSpawnWorldPosition()
    {
        Transform hostT = bounds.transform;
        Vector3 c = bounds.center;
        // This is the full box size; the 0.5 factor below halves each draw between -size and size
        // to span half the size around center.
        Vector3 ext = bounds.size;

        float pickupR = EstimateGemPickupWorldRadius();
        bool hasHead = TryFindSnakeHeadXZ(out Vector3 headXZ, out float headR);
        // For example pickup 1.1 + head 0.4 + clearance 0.35 gives 1.85, compared squared as
        // 3.4225; without a head any point is accepted.
        float minSeparation = pickupR + (hasHead ? headR + extraClearanceFromHead : 0f);
        float minSep2 = minSeparation * minSeparation;

        var rng = GemStream();
        for (int i = 0; i < maxSpawnAttempts; i++)
        {
            // Built in the box's local space, e.g. size x 10 and center x 2 span x from -3 to 7,
            // before TransformPoint applies the box's position, rotation and scale.
            Vector3 local = new Vector3(
                rng.Range(-ext.x, ext.x) * 0.5f + c.x,
                rng.Range(-ext.y, ext.y) * 0.5f + c.y,
                rng.Range(-ext.z, ext.z) * 0.5f + c.z
            );
            Vector3 world = hostT.TransformPoint(local);
            // Only XZ distance is checked, so height within the box does not matter.
            if (!hasHead || SqrXZ(headXZ.x, headXZ.z, world.x, world.z) >= minSep2)
                return world;
        }

        // When all attempts fail, one more point is drawn and returned with no clearance check, so
        // a gem is still placed.
        Vector3 localF = new Vector3(
            rng.Range(-ext.x, ext.x) * 0.5f + c.x,
            rng.Range(-ext.y, ext.y) * 0.5f + c.y,
            rng.Range(-ext.z, ext.z) * 0.5f + c.z
        );
        return hostT.TransformPoint(localF);
    }

    private float EstimateGemPickupWorldRadius()
    {
        if (gemPrefab == null) return gemPickupFallbackRadius;
        SphereCollider sc = gemPrefab.GetComponent<SphereCollider>();
        if (sc == null) return gemPickupFallbackRadius;
        // Reads the prefab asset's root scale and takes the largest axis, matching how Unity
        // scales a sphere collider's radius.
        Vector3 s = gemPrefab.transform.lossyScale;
        float scale = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        // The 0.05 floor keeps a tiny or zero radius from dropping the pickup's own share of the
        // separation.
        return Mathf.Max(sc.radius * scale, 0.05f);
    }

    private static bool TryFindSnakeHeadXZ(out Vector3 headXZ, out float radiusXZ)
    {
        headXZ = default;
        radiusXZ = 0f;
        // SnakeController heads are tried first and the first one reporting a position wins;
        // SnakePhysicsController is consulted only if none does.
        foreach (var snake in FindObjectsByType<SnakeController>(FindObjectsSortMode.None))
        {
            if (snake == null || !snake.isActiveAndEnabled) continue;
            if (snake.TryGetHeadWorldPosition(out Vector3 pos))
            {
                headXZ = FlatXZ(pos);
                radiusXZ = snake.HeadCapsuleApproxWorldRadiusXZ();
                return true;
            }
        }

        foreach (var forest in FindObjectsByType<SnakePhysicsController>(FindObjectsSortMode.None))
        {
            if (forest == null || !forest.isActiveAndEnabled) continue;
            if (forest.TryGetHeadWorldPosition(out Vector3 pos))
            {
                headXZ = FlatXZ(pos);
                radiusXZ = forest.HeadCapsuleApproxWorldRadiusXZ();
                return true;
            }
        }

        return false;
    }

    private static Vector3 FlatXZ(Vector3 v) => new Vector3(v.x, 0f, v.z);

    private static float SqrXZ(float ax, float az, float bx, float bz)
    {
        float dx = ax - bx;
        float dz = az - bz;
        return dx * dx + dz * dz;
    }
}
