/*
 * Turns a gem into a one-time pickup for the snake's head. Its first contact with the head capsule
 * adds a point, spawns an effect and plays a detached sound. It then drives its scale along an
 * authored curve, destroys itself and asks GemSpawner for the next gem. Awake forces a kinematic,
 * frozen Rigidbody on the root so trigger events reach this object, and builds an optional
 * camera-facing halo quad that LateUpdate keeps turned to the main camera. Each gem owns its halo
 * material, while the radial mask texture is built once and shared through a static field.
 */
using DG.Tweening;
using torrirex.common;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Gem pickup: soft quad halo (radial mask + additive shader), optional bob, then pickup scale curve.
/// OnTriggerEnter on the root collider (child Bob uses a separate rigidbody so it does not steal the pickup).
/// </summary>
public class GemCollectable : MonoBehaviour
{
    [Header("Soft halo (quad + additive shader, no bloom)")]
    [SerializeField] private bool haloEnabled = true;
    [SerializeField] private Color haloTint = new Color(1f, 0.93f, 0.62f, 1f);
    [SerializeField, Min(0)] private float haloBrightness = 1.15f;
    /// <summary>
    /// The quad primitive is 1x1, so the default 1.35 makes the halo 1.35 local units across,
    /// centred on the gem root.
    /// </summary>
    [Tooltip("Local uniform scale for the 1×1 Unity quad (relative to gem root).")]
    [SerializeField, Min(0.25f)] private float haloQuadScale = 1.35f;

    [Tooltip("Optional; if null, uses Shader.Find(\"ForestSnake/GemHalo\").")]
    [SerializeField] private Shader haloShader;

    [SerializeField] private IntVariable score;
    [SerializeField] private GameObject collectParticlePrefab;

    [Header("Pickup scale")]
    [Tooltip("Time axis 0…1 over the pickup; value is uniform multiplier applied to local scale at pickup start.")]
    [SerializeField] private AnimationCurve pickupScaleCurve;
    [SerializeField, Min(0.05f)] private float pickupAnimDuration = 0.34f;

    [SerializeField] private AudioSource pickupAudioSource;

    [Tooltip("Minimum time before the temporary sound object is destroyed; extends if the clip is longer.")]
    [SerializeField, Min(0.5f)] private float pickupSoundHolderMinLifetimeSeconds = 3f;

    /// <summary>
    /// Set on the first valid contact, so later triggers during the scale tween cannot score or
    /// notify the spawner twice.
    /// </summary>
    private bool _collected;
    private BobAnimation _bob;
    /// <summary>
    /// Kept so OnDestroy and a repeated Collect can stop the running pickup tween.
    /// </summary>
    private Tween _pickupTween;
    private Transform _haloBillboard;
    private Material _haloMaterial;

    /// <summary>
    /// Shared by every gem and built lazily on the first halo setup; no gem destroys it.
    /// </summary>
    private static Texture2D s_haloMaskTex;

    private void Awake()
    {
        // OnTriggerEnter needs a Rigidbody on this object or a parent. Child "Bob" keeps its own rigidbody.
        if (!TryGetComponent<Rigidbody>(out _))
            gameObject.AddComponent<Rigidbody>();

        // Fetched after the optional add so an existing and a new Rigidbody get the same setup: no
        // gravity or motion, yet trigger callbacks still fire.
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezeAll;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;

        SetupGemHaloIfNeeded();

        // Bob often lives on a child with its own RigidBody so it does not compete with the trigger
        _bob = GetComponentInChildren<BobAnimation>();
    }

    private void LateUpdate()
    {
        // LateUpdate runs after all Update calls, so camera movement made in Update this frame is
        // already applied when the halo turns.
        FaceGemHaloTowardCamera();
    }

    private void OnDestroy()
    {
        // Kill(false) does not run OnComplete, so a gem destroyed by other means does not notify
        // the spawner.
        _pickupTween?.Kill(false);
        // The halo material was created with new Material, so it is freed here, while the shared
        // mask texture is left alone.
        if (_haloMaterial != null)
            Destroy(_haloMaterial);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_collected) return;
        if (!IsSnakeHeadCollider(other)) return;
        Collect();
    }

    private static bool IsSnakeHeadCollider(Collider other)
    {
        // Only a capsule that the parent SnakeController reports as its head bone capsule counts;
        // other snake colliders and all non-capsules are ignored.
        if (other is not CapsuleCollider) return false;
        var snake = other.GetComponentInParent<SnakeController>();
        if (snake != null && snake.IsHeadBoneCapsule(other))
            return true;
        return false;
    }

    private void PlayPickupSoundDetached()
    {
        if (pickupAudioSource == null || pickupAudioSource.clip == null)
            return;
        // Unparenting with world position kept lets the sound go on playing after the gem object
        // is destroyed.
        pickupAudioSource.transform.SetParent(null, true);
        pickupAudioSource.loop = false;
        pickupAudioSource.Play();
        // Playback time scales inversely with pitch, so a 1 s clip at pitch 2 lasts 0.5 s; the
        // 0.001 floor avoids dividing by zero at pitch 0.
        float clipSec = pickupAudioSource.clip.length / Mathf.Max(0.001f, Mathf.Abs(pickupAudioSource.pitch));
        // The holder lives for the longer of the minimum lifetime and the playback time plus 0.05
        // s; with the 3 s default and a 0.5 s clip it is removed after 3 s.
        Destroy(pickupAudioSource.gameObject, Mathf.Max(pickupSoundHolderMinLifetimeSeconds, clipSec + 0.05f));
    }

    private void Collect()
    {
        _collected = true;

        _bob?.StopBobbing();

        if (score != null)
            score.Value++;

        if (collectParticlePrefab != null)
        {
            GameObject fx = Instantiate(
                collectParticlePrefab,
                transform.position,
                Quaternion.identity
            );
            // The effect is not parented to the gem and is removed after 8 seconds whatever its
            // own length.
            Destroy(fx, 8f);
        }

        PlayPickupSoundDetached();

        // With fewer than two keys there is no animation, so the gem is removed at once but the
        // spawner is still notified and the next gem still appears.
        if (pickupScaleCurve == null || pickupScaleCurve.length < 2)
        {
            Debug.LogError(
                $"[GemCollectable] '{name}' needs pickupScaleCurve authored on the prefab (Bridge set_field).", this);
            Destroy(gameObject);
            GemSpawner.NotifyGemCollected();
            return;
        }

        // Stops other tweens on this transform so none of them write localScale alongside the
        // pickup tween.
        transform.DOKill();

        _pickupTween?.Kill(false);
        // Each update multiplies this captured scale rather than the current one, so the
        // multipliers never compound.
        Vector3 baseScale = transform.localScale;
        float tAnim = 0f;
        // A plain float runs 0 to 1 linearly and is used as the curve's time, so the curve alone
        // shapes the motion; keys (0,1) and (1,0) would shrink the gem from full size to nothing
        // over 0.34 s.
        _pickupTween = DOTween.To(
                () => tAnim,
                p =>
                {
                    tAnim = p;
                    // Negative curve values clamp to 0 so the scale never flips sign.
                    float m = Mathf.Max(0f, pickupScaleCurve.Evaluate(p));
                    transform.localScale = baseScale * m;
                },
                1f,
                pickupAnimDuration
            )
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // The spawner hears of the pickup only after the animation ends, so the next gem
                // appears once this one has finished.
                Destroy(gameObject);
                GemSpawner.NotifyGemCollected();
            });
    }

    private void SetupGemHaloIfNeeded()
    {
        if (!haloEnabled) return;

        Shader shader = haloShader != null ? haloShader : Shader.Find("ForestSnake/GemHalo");
        // Without a usable shader no quad is made, _haloBillboard stays null and the billboard
        // step does nothing.
        if (shader == null || !shader.isSupported) return;

        GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        quad.name = "GemHalo";
        quad.transform.SetParent(transform, false);
        quad.transform.localPosition = Vector3.zero;
        quad.transform.localRotation = Quaternion.identity;
        quad.transform.localScale = Vector3.one * haloQuadScale;
        quad.transform.SetAsFirstSibling();

        // The quad primitive comes with a collider; child colliders also report to the root
        // Rigidbody, so leaving it would enlarge the pickup area.
        if (quad.TryGetComponent<Collider>(out Collider quadCollider))
            Destroy(quadCollider);

        MeshRenderer mr = quad.GetComponent<MeshRenderer>();
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;

        // A material per gem, freed in OnDestroy; only the mask texture is shared.
        _haloMaterial = new Material(shader) { name = "GemHaloRuntime" };
        _haloMaterial.SetTexture("_MainTex", HaloSharedMaskTexture());
        _haloMaterial.SetColor("_Color", haloTint);
        _haloMaterial.SetFloat("_Intensity", haloBrightness);
        mr.sharedMaterial = _haloMaterial;

        _haloBillboard = quad.transform;
        // Turned once here so the first rendered frame already faces the camera.
        FaceGemHaloTowardCamera();
    }

    private void FaceGemHaloTowardCamera()
    {
        if (_haloBillboard == null) return;
        Camera cam = Camera.main;
        if (cam == null) return;
        Vector3 toCam = cam.transform.position - _haloBillboard.position;
        // A camera sitting on the halo gives a zero direction, which LookRotation cannot use, so
        // the rotation is left as it was.
        if (toCam.sqrMagnitude < 1e-10f) return;
        _haloBillboard.rotation = Quaternion.LookRotation(toCam.normalized, Vector3.up);
    }

    private static Texture2D HaloSharedMaskTexture()
    {
        if (s_haloMaskTex != null)
            return s_haloMaskTex;

        // Built once at 128x128 without mipmaps; clamping keeps the transparent border from
        // repeating across the quad.
        const int size = 128;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
            name = "GemHaloRadialMask"
        };

        // Maps pixel indices to -1..1 around the centre: half is 63.5, so pixel 0 gives -1 and
        // pixel 127 gives +1; corners go past 1 and are clamped.
        float half = (size - 1) * 0.5f;
        const float inner = 0.22f;
        const float outer = 1f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = (x - half) / Mathf.Max(0.001f, half);
                float dy = (y - half) / Mathf.Max(0.001f, half);
                float r = Mathf.Clamp01(Mathf.Sqrt(dx * dx + dy * dy));
                // Alpha is a ring: zero inside r 0.22, rising to full by 0.72, falling from 0.78
                // to zero at 1, with an extra fade past 0.88.
                // SmoothStep eases between its first two values and clamps its third, so each edge
                // eases 0..1 as r crosses its bounds.
                float ring = Mathf.SmoothStep(0f, 1f, (r - inner) / (0.72f - inner)) * (1f - Mathf.SmoothStep(0f, 1f, (r - 0.78f) / (outer - 0.78f)));
                float edgeFade = 1f - Mathf.SmoothStep(0f, 1f, (r - 0.88f) / (outer - 0.88f));
                float alpha = Mathf.Clamp01(ring * edgeFade);
                // RGB stays white so the material's _Color supplies the tint and only alpha
                // carries the mask.
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        // Passing true uploads the pixels and frees the CPU copy, so the texture cannot be written
        // again afterwards.
        tex.Apply(false, true);
        s_haloMaskTex = tex;
        return s_haloMaskTex;
    }
}
