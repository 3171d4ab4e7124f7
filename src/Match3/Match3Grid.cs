/*
 * Builds and runs a match-three board held in a width by height array of pieces. Start fills the
 * board with types chosen so that no row or column begins with three alike, wherever enough types
 * exist. SwapPieces exchanges two cells in the array and keeps the swap only if the board then
 * holds a match. A kept swap hands off to a coroutine that loops through pop, gravity and refill
 * waves until no match remains, scaling shake, sound and particles by chain depth and burst size.
 * The isResolving flag, shared by these coroutines, blocks new swaps from the first swap wait
 * until the board settles.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace Match3 {
    public class Match3Grid : MonoBehaviour {
        [Header("Grid Dimensions")]
        public int width = 8;
        public int height = 8;
        public float spacing = 1.2f;

        [Header("Prefabs")]
        public Match3Piece[] piecePrefabs;

        [Header("Grid Constraints")]
        public Transform gridOrigin;
        public Camera mainCamera;   // camera for screen shake

        [Header("Juice — Camera shake")]
        public float shakeIntensity = 0.05f;
        public float shakeDuration = 0.15f;

        [Header("Juice — Combo timing")]
        [Tooltip("Extra pause before pops on wave 2+ (readable beat between cascades).")]
        public float comboWaveBeatSeconds = 0.14f;

        [Tooltip("Base pause after pops before gravity; scales slightly with chain depth.")]
        public float comboPauseAfterPopSeconds = 0.2f;

        [Tooltip("After gravity settles, before new gems spawn.")]
        public float comboGravitySettleSeconds = 0.30f;

        [Tooltip("After spawns, before scanning for the next match.")]
        public float comboReplenishSettleSeconds = 0.40f;

        [Header("Juice — Combo punch")]
        [Tooltip("Master multiplier for particle scale, shake, accent volumes, and destroy SFX.")]
        [Range(0.65f, 1.35f)]
        public float comboIntensity = 1f;

        [Tooltip("Minimum clears in one wave to count as a 'large burst' for audio + layered particles.")]
        public int largeBurstAccentThreshold = 6;

        [Header("Juice — Combo assets")]
        [Tooltip("Stacked cascade sting. If unset, loads Resources/Match3Juice/ComboChainAccent.")]
        public AudioClip comboChainAccentClip;

        [Tooltip("When one wave clears many gems. If unset, loads Resources/Match3Juice/LargeBurstAccent.")]
        public AudioClip largeBurstAccentClip;

        [Tooltip("Extra ParticleSystem layered at the combo accent position when the chain or large-burst thresholds hit — tune slower / larger than gem pop FX for depth.")]
        [FormerlySerializedAs("comboLargeBurstAccentParticlesPrefab")]
        [FormerlySerializedAs("comboChainAccentParticlesPrefab")]
        public ParticleSystem comboAccentParticlesPrefab;

        [Tooltip("Seconds after the last particle dies before destroying the layered combo accent object.")]
        [FormerlySerializedAs("comboCenterBurstDestroyPaddingSeconds")]
        public float comboAccentDestroyPaddingSeconds = 0.25f;

        /// <summary>
        /// These constants tune the combo formulas below. The "extra gem" terms count clears beyond
        /// GemCountBaseline, so a plain three-gem wave adds nothing for burst size.
        /// </summary>
        private const int GemCountBaseline = 3;
        private const float PauseAddedPerChainStep = 0.022f;
        private const float PauseAfterPopMax = 0.32f;
        private const float ParticleMulPerChainStep = 0.11f;
        private const float ParticleMulPerExtraGem = 0.045f;
        private const float ParticleScaleMin = 1f;
        private const float ParticleScaleMax = 2.35f;
        private const float DestroyVolBase = 0.85f;
        private const float DestroyVolPerChainStep = 0.06f;
        private const float DestroyVolPerExtraGem = 0.025f;
        private const int DestroyCrowdClusterAbove = 4;
        private const float DestroyCrowdSqrtNumerator = 4.2f;
        private const float DestroyVolMin = 0.25f;
        private const float DestroyVolMax = 1f;
        private const float ShakeDramaPerChainStep = 1.35f;
        private const float ShakeDramaPerExtraGem = 0.38f;
        private const float ShakeDramaClampMax = 16f;
        private const float ShakeDurMulPerDrama = 0.052f;
        private const float ShakeAmpMulPerDrama = 0.064f;
        private const float ShakeDurMulMax = 2.28f;
        private const float ShakeAmpMulMax = 3.05f;
        private const int ChainAccentMinStep = 2;
        private const float ChainAccentVolBase = 0.34f;
        private const float ChainAccentVolPerStep = 0.065f;
        private const float ChainAccentVolMin = 0.32f;
        private const float ChainAccentVolMax = 0.92f;
        private const float LargeBurstVolBase = 0.38f;
        private const float LargeBurstVolPerGem = 0.028f;
        private const float LargeBurstVolMin = 0.35f;
        private const float LargeBurstVolMax = 1f;
        private const float LargeBurstSecondaryMul = 0.92f;

        [Header("Juice — Audio")]
        public AudioClip failedSwapClip;

        private void Awake() {
            EnsureComboJuiceAudioResources();
        }

        /// <summary>
        /// Falls back to the Resources clips only when no clip was assigned, so an Inspector
        /// assignment takes precedence. Resources.Load returns null for a missing asset, and both
        /// play sites check for null.
        /// </summary>
        private void EnsureComboJuiceAudioResources() {
            if (comboChainAccentClip == null)
                comboChainAccentClip = Resources.Load<AudioClip>("Match3Juice/ComboChainAccent");
            if (largeBurstAccentClip == null)
                largeBurstAccentClip = Resources.Load<AudioClip>("Match3Juice/LargeBurstAccent");
        }

        /// <summary>
        /// Cell [x, y] holds the piece in column x, row y, with gravity pulling toward y = 0. A
        /// null marks an empty cell between clearing and refilling.
        /// </summary>
        private Match3Piece[,] grid;
        /// <summary>
        /// True while a swap animates or a cascade runs. SwapPieces ignores input while it is set.
        /// </summary>
        private bool isResolving;

        private void Start() {
            GenerateGrid();
        }

        private void GenerateGrid() {
            ClearGrid();
            // The array is allocated before spawning because SpawnNewPiece writes each new piece
            // straight into it.
            grid = new Match3Piece[width, height];

            int[,] stableTypes = BuildStableInitialTypes();
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    SpawnNewPiece(x, y, stableTypes[x, y]);
                }
            }
        }

        /// <summary>
        /// Fills the board row by row, left to right, so when a cell is picked its two left and two
        /// lower neighbours already hold final types. With no prefabs every entry stays 0, and the
        /// spawns that follow only log errors.
        /// </summary>
        private int[,] BuildStableInitialTypes() {
            int typeCount = piecePrefabs != null ? piecePrefabs.Length : 0;
            int[,] types = new int[width, height];
            if (typeCount <= 0)
                return types;

            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    types[x, y] = PickStableType(types, x, y, typeCount);
                }
            }

            return types;
        }

        /// <summary>
        /// Forbids any type that would complete a run of three with the two cells to the left or
        /// the two cells below. Example: left cells 2 and 2 forbid type 2, and lower cells 1 and 1
        /// also forbid 1, leaving 0 and 3 out of four types. Only when every type is forbidden, as
        /// can happen with one or two types, does it fall back to a free pick.
        /// </summary>
        private static int PickStableType(int[,] types, int x, int y, int typeCount) {
            bool[] forbidden = new bool[typeCount];
            if (x >= 2 && types[x - 1, y] == types[x - 2, y])
                forbidden[types[x - 1, y]] = true;
            if (y >= 2 && types[x, y - 1] == types[x, y - 2])
                forbidden[types[x, y - 1]] = true;

            var candidates = new List<int>(typeCount);
            for (int t = 0; t < typeCount; t++) {
                if (!forbidden[t])
                    candidates.Add(t);
            }

            if (candidates.Count > 0)
                return candidates[Random.Range(0, candidates.Count)];

            return Random.Range(0, typeCount);
        }

        /// <summary>
        /// Picks a uniformly random type with no match check. This is how refills create the new
        /// matches that drive further cascade waves.
        /// </summary>
        private void SpawnNewPiece(int x, int y) {
            if (piecePrefabs == null || piecePrefabs.Length == 0) {
                Debug.LogError("Piece Prefabs array is empty on Match3Grid!", this);
                return;
            }

            SpawnNewPiece(x, y, Random.Range(0, piecePrefabs.Length));
        }

        private void SpawnNewPiece(int x, int y, int pieceTypeIndex) {
            if (piecePrefabs == null || piecePrefabs.Length == 0) {
                Debug.LogError("Piece Prefabs array is empty on Match3Grid!", this);
                return;
            }

            pieceTypeIndex = Mathf.Clamp(pieceTypeIndex, 0, piecePrefabs.Length - 1);
            // Every piece starts at row index height + 1, two rows above the top row, and moves
            // down to its cell, so new gems drop in from above.
            Vector3 spawnPos = GetWorldPosition(x, height + 1);
            Vector3 targetPos = GetWorldPosition(x, y);

            Match3Piece newPiece = Object.Instantiate(piecePrefabs[pieceTypeIndex], spawnPos, Quaternion.identity, gridOrigin);
            newPiece.Init(x, y, pieceTypeIndex, this);
            // The array is updated before the move starts, so match scans see the piece at once
            // even while it is still falling.
            grid[x, y] = newPiece;
            newPiece.MoveTo(x, y, targetPos, true);
        }

        /// <summary>
        /// Centers the board on its origin. With width 8 and spacing 1.2, totalWidth is 8.4, so
        /// column 0 sits at x = -4.2 and column 7 at 4.2. The local point is converted through
        /// gridOrigin when one is set.
        /// </summary>
        public Vector3 GetWorldPosition(int x, int y) {
            float totalWidth = (width - 1) * spacing;
            float totalHeight = (height - 1) * spacing;
            Vector3 localPos = new Vector3(x * spacing - totalWidth / 2f, y * spacing - totalHeight / 2f, 0);
            if (gridOrigin != null) return gridOrigin.TransformPoint(localPos);
            return localPos;
        }

        /// <summary>
        /// Swaps the two cells in the array first so FindAllMatches tests the board as it would be
        /// after the swap. A match anywhere on the board counts, not only at the two moved cells.
        /// </summary>
        public void SwapPieces(int x1, int y1, int x2, int y2) {
            if (isResolving) return;

            Match3Piece p1 = grid[x1, y1];
            Match3Piece p2 = grid[x2, y2];
            // An empty cell on either side aborts the swap before anything changes.
            if (p1 == null || p2 == null) return;

            grid[x1, y1] = p2;
            grid[x2, y2] = p1;

            bool willMatch = FindAllMatches().Count > 0;

            p1.MoveTo(x2, y2, GetWorldPosition(x2, y2), willMatch);
            p2.MoveTo(x1, y1, GetWorldPosition(x1, y1), willMatch);

            StartCoroutine(CheckSwapValidity(p1, p2, x1, y1, x2, y2, willMatch));
        }

        /// <summary>
        /// Sets isResolving at once and waits one p1 move duration for the swap tween. A swap with
        /// no match plays the failure clip midway between the two cells, restores both cells in the
        /// array and moves the pieces back, clearing the flag only after that return move. A swap
        /// with a match leaves the flag set and starts the cascade loop, which clears it at the
        /// end.
        /// </summary>
        private IEnumerator CheckSwapValidity(Match3Piece p1, Match3Piece p2, int origX1, int origY1, int origX2, int origY2, bool swapCreatesMatch) {
            isResolving = true;
            yield return new WaitForSeconds(p1.moveDuration);

            if (!swapCreatesMatch) {
                if (failedSwapClip != null) {
                    Vector3 failedSwapPos = (GetWorldPosition(origX1, origY1) + GetWorldPosition(origX2, origY2)) * 0.5f;
                    AudioSource.PlayClipAtPoint(failedSwapClip, failedSwapPos);
                }
                grid[origX1, origY1] = p1;
                grid[origX2, origY2] = p2;

                p1.MoveTo(origX1, origY1, GetWorldPosition(origX1, origY1), false);
                p2.MoveTo(origX2, origY2, GetWorldPosition(origX2, origY2), false);
                yield return new WaitForSeconds(p1.moveDuration);
                isResolving = false;
            } else {
                StartCoroutine(ResolveMatchesRoutine());
            }
        }

        /// <summary>
        /// Scans every horizontal window of three cells, then every vertical one, and collects the
        /// pieces whose three types are equal. Overlapping windows and crossing runs add each piece
        /// only once: a row of four yields two windows but four pieces. Count is therefore the
        /// number of distinct pieces to clear. Windows with an empty cell are skipped.
        /// </summary>
        private List<Match3Piece> FindAllMatches() {
            var matches = new List<Match3Piece>();

            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width - 2; x++) {
                    Match3Piece p1 = grid[x, y];
                    Match3Piece p2 = grid[x + 1, y];
                    Match3Piece p3 = grid[x + 2, y];

                    if (p1 != null && p2 != null && p3 != null) {
                        if (p1.pieceType == p2.pieceType && p2.pieceType == p3.pieceType) {
                            if (!matches.Contains(p1)) matches.Add(p1);
                            if (!matches.Contains(p2)) matches.Add(p2);
                            if (!matches.Contains(p3)) matches.Add(p3);
                        }
                    }
                }
            }

            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height - 2; y++) {
                    Match3Piece p1 = grid[x, y];
                    Match3Piece p2 = grid[x, y + 1];
                    Match3Piece p3 = grid[x, y + 2];

                    if (p1 != null && p2 != null && p3 != null) {
                        if (p1.pieceType == p2.pieceType && p2.pieceType == p3.pieceType) {
                            if (!matches.Contains(p1)) matches.Add(p1);
                            if (!matches.Contains(p2)) matches.Add(p2);
                            if (!matches.Contains(p3)) matches.Add(p3);
                        }
                    }
                }
            }

            return matches;
        }

        /// <summary>
        /// Each pass of the loop is one cascade wave: rescan, pause for a beat from the second wave
        /// on, raise comboChainStep, play the combo presentation, remove matched pieces, wait,
        /// apply gravity, wait, refill, wait. The loop ends only when a rescan after a refill finds
        /// nothing. comboChainStep is 1 for the player's swap and rises by one per cascade.
        /// </summary>
        private IEnumerator ResolveMatchesRoutine() {
            isResolving = true;
            bool hasMatches = true;
            int comboChainStep = 0;

            while (hasMatches) {
                List<Match3Piece> matches = FindAllMatches();
                if (matches.Count == 0) {
                    hasMatches = false;
                    break;
                }

                if (comboChainStep >= 1 && comboWaveBeatSeconds > 0f)
                    yield return new WaitForSeconds(comboWaveBeatSeconds);

                comboChainStep += 1;

                // burstSize counts distinct pieces, so a cross of two three-runs sharing one gem
                // gives 5, not 6.
                int burstSize = matches.Count;
                float particleMul = ComboParticleScaleMul(comboChainStep, burstSize);
                float destroyVolMul = ComboPerGemDestroyVolumeMul(comboChainStep, burstSize);

                PlayComboPresentation(comboChainStep, burstSize);

                foreach (var piece in matches) {
                    if (piece != null) {
                        // The cell is emptied here because ApplyGravity and ReplenishGrid act only
                        // on null cells in the array.
                        grid[piece.xIndex, piece.yIndex] = null;
                        piece.DestroyPiece(particleMul, destroyVolMul);
                    }
                }

                yield return new WaitForSeconds(JuicePauseAfterPop(comboChainStep));

                ApplyGravity();
                yield return new WaitForSeconds(comboGravitySettleSeconds);

                ReplenishGrid();
                yield return new WaitForSeconds(comboReplenishSettleSeconds);
            }

            isResolving = false;
        }

        private float ComboIntensityMul() {
            // The same bounds as the Range on comboIntensity.
            return Mathf.Clamp(comboIntensity, 0.65f, 1.35f);
        }

        /// <summary>
        /// Each chain step after the first adds 0.11, and each gem past three adds 0.045. The sum
        /// is clamped to 1 through 2.35 before intensity is applied. Example: step 3 clearing 7
        /// gems gives 1.22 + 0.18 = 1.40, times intensity 1.
        /// </summary>
        private float ComboParticleScaleMul(int comboChainStep, int burstSize) {
            float intensity = ComboIntensityMul();
            float chain = 1f + (comboChainStep - 1) * ParticleMulPerChainStep;
            float crowd = Mathf.Max(0f, burstSize - GemCountBaseline) * ParticleMulPerExtraGem;
            return Mathf.Clamp(chain + crowd, ParticleScaleMin, ParticleScaleMax) * intensity;
        }

        /// <summary>
        /// Starts at 0.85, plus 0.06 per chain step and 0.025 per gem past three, so step 1 with 3
        /// gems gives 0.91. Above four gems a crowd factor of 4.2 / sqrt(burst) applies, clamped to
        /// 0.38 through 1. That factor only drops below 1 from 18 gems on; with 25 gems it is 0.84.
        /// </summary>
        private float ComboPerGemDestroyVolumeMul(int comboChainStep, int burstSize) {
            float intensity = ComboIntensityMul();
            float v = DestroyVolBase + comboChainStep * DestroyVolPerChainStep
                      + Mathf.Max(0f, burstSize - GemCountBaseline) * DestroyVolPerExtraGem;
            float crowd = burstSize <= DestroyCrowdClusterAbove
                ? 1f
                : Mathf.Clamp(DestroyCrowdSqrtNumerator / Mathf.Sqrt(burstSize), 0.38f, 1f);
            return Mathf.Clamp(v * crowd * intensity, DestroyVolMin, DestroyVolMax);
        }

        /// <summary>
        /// The pause grows by 0.022 seconds per chain step and is capped at 0.32. With the default
        /// 0.2 base, step 1 waits 0.222 seconds and step 6 onward waits 0.32. A base set above 0.32
        /// is also cut to 0.32.
        /// </summary>
        private float JuicePauseAfterPop(int comboChainStep) {
            return Mathf.Min(comboPauseAfterPopSeconds + comboChainStep * PauseAddedPerChainStep, PauseAfterPopMax);
        }

        private Vector3 ComboAudioPosition() {
            if (gridOrigin != null)
                return gridOrigin.position;

            return transform.position;
        }

        /// <summary>
        /// Combines chain depth and burst size into one score from 1 to 16. Step 1 with 3 gems
        /// gives 1.35; step 2 with 5 gems gives 2.7 + 0.76 = 3.46.
        /// </summary>
        private static float ComboShakeDrama(int comboChainStep, int burstSize) {
            return Mathf.Clamp(
                comboChainStep * ShakeDramaPerChainStep + Mathf.Max(0, burstSize - GemCountBaseline) * ShakeDramaPerExtraGem,
                1f,
                ShakeDramaClampMax);
        }

        /// <summary>
        /// Runs once per wave, before the pieces are destroyed. Camera shake plays whenever a
        /// camera is set. The chain sting needs step 2 or more, the large-burst sting needs
        /// burstSize at or above the threshold, and the layered particles need either condition.
        /// </summary>
        private void PlayComboPresentation(int comboChainStep, int burstSize) {
            float intensity = ComboIntensityMul();
            float drama = ComboShakeDrama(comboChainStep, burstSize);
            // Because drama never exceeds 16, durMul reaches at most 1.832 and ampMul at most
            // 2.024, both below their clamps.
            float durMul = Mathf.Clamp(1f + drama * ShakeDurMulPerDrama, 1f, ShakeDurMulMax);
            float ampMul = Mathf.Clamp(1f + drama * ShakeAmpMulPerDrama, 1f, ShakeAmpMulMax);

            if (mainCamera != null) {
                float dur = shakeDuration * durMul;
                float strength = shakeIntensity * ampMul * intensity;
                // Vibrato scales with drama, staying within 12 to 28.
                int vibrato = Mathf.Clamp(
                    Mathf.RoundToInt(14f + drama * 1.35f),
                    12,
                    28);
                // Drama is at least 1, so randomness starts at 60.2 and reaches the 84 cap at a
                // drama of about 11.8.
                float randomness = Mathf.Clamp(58f + drama * 2.2f, 52f, 84f);
                Vector3 vec = new Vector3(strength, strength * 0.94f, strength * 0.42f);
                // Passes snapping off and fade-out on, so the shake eases down to rest.
                mainCamera.transform.DOShakePosition(dur, vec, vibrato, randomness, false, true);
            }

            Vector3 audioPos = ComboAudioPosition();

            if (comboChainStep >= ChainAccentMinStep && comboChainAccentClip != null) {
                // Step 2 at intensity 1 gives 0.34 + 0.13 = 0.47. The 0.92 cap is reached from
                // step 9 on.
                float vol = Mathf.Clamp(
                    (ChainAccentVolBase + comboChainStep * ChainAccentVolPerStep) * intensity,
                    ChainAccentVolMin,
                    ChainAccentVolMax);
                PlayComboAccentClip(comboChainAccentClip, audioPos, vol, comboChainStep);
            }

            if (burstSize >= largeBurstAccentThreshold && largeBurstAccentClip != null) {
                // Six gems at intensity 1 give 0.38 + 0.168 = 0.548. The 0.92 factor is applied
                // after the clamp, giving about 0.504, so this sting never exceeds 0.92.
                float vol = Mathf.Clamp(
                    (LargeBurstVolBase + burstSize * LargeBurstVolPerGem) * intensity,
                    LargeBurstVolMin,
                    LargeBurstVolMax);
                PlayComboAccentClip(largeBurstAccentClip, audioPos, vol * LargeBurstSecondaryMul, comboChainStep);
            }

            if (comboAccentParticlesPrefab != null && (comboChainStep >= ChainAccentMinStep || burstSize >= largeBurstAccentThreshold)) {
                // Step 1 with 6 gems at intensity 1 gives 0.88 + 0.38 + 0.038 + 0.102 = 1.40.
                float worldScale = Mathf.Clamp(
                    0.88f + intensity * 0.38f + comboChainStep * 0.038f + burstSize * 0.017f,
                    0.72f,
                    2.25f);
                SpawnAccentParticles(comboAccentParticlesPrefab, audioPos, worldScale);
            }
        }

        /// <summary>
        /// Builds a temporary GameObject with a fully 3D AudioSource that rolls off linearly from 2
        /// to 80 units. This lets both volume and pitch be set per clip.
        /// </summary>
        private static void PlayComboAccentClip(AudioClip clip, Vector3 position, float volume, int comboChainStep) {
            if (clip == null)
                return;

            // Pitch falls linearly from 1 at step 2 to 0.9 at step 14 and stays there. Step 8
            // gives t = 0.5 and a pitch of 0.95.
            float pitchT = Mathf.Clamp01((comboChainStep - ChainAccentMinStep) / 12f);
            float pitch = Mathf.Lerp(1f, 0.9f, pitchT);

            var go = new GameObject("_ComboAccentOneShot") {
                transform = { position = position },
            };

            var src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.volume = volume;
            src.pitch = pitch;
            src.spatialBlend = 1f;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 2f;
            src.maxDistance = 80f;
            src.Play();

            // A lower pitch plays the clip for longer, so the lifetime divides clip length by
            // pitch and adds 0.1 seconds. A 1-second clip at pitch 0.95 lives about 1.15 seconds.
            Object.Destroy(go, clip.length / Mathf.Max(0.05f, Mathf.Abs(pitch)) + 0.1f);
        }

        /// <summary>
        /// Parents the instance under gridOrigin and sets localScale, so the effective size also
        /// depends on the scale of gridOrigin. The instance is destroyed after emission duration
        /// plus the longest particle lifetime plus the padding.
        /// </summary>
        private void SpawnAccentParticles(ParticleSystem prefab, Vector3 worldPosition, float uniformScale) {
            if (prefab == null)
                return;

            ParticleSystem instance = Object.Instantiate(prefab, worldPosition, Quaternion.identity, gridOrigin);
            instance.transform.localScale = Vector3.one * uniformScale;
            instance.Play();
            float destroyAfter = Match3ComboJuiceParticles.AutoDestroyDelay(instance, comboAccentDestroyPaddingSeconds);
            Object.Destroy(instance.gameObject, destroyAfter);
        }

        /// <summary>
        /// Compacts each column toward y = 0 in one bottom-up pass. Each empty cell takes the
        /// nearest piece above it, and that piece's old cell becomes empty to be handled later in
        /// the same pass. Example: a column of A, null, null, B becomes A, B, null, null, with B
        /// moved once.
        /// </summary>
        private void ApplyGravity() {
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    if (grid[x, y] == null) {
                        for (int yAbove = y + 1; yAbove < height; yAbove++) {
                            if (grid[x, yAbove] != null) {
                                Match3Piece pullDown = grid[x, yAbove];
                                grid[x, y] = pullDown;
                                grid[x, yAbove] = null;
                                pullDown.MoveTo(x, y, GetWorldPosition(x, y), true);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills every cell still empty after gravity, which are all at the tops of columns, with
        /// random types.
        /// </summary>
        private void ReplenishGrid() {
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    if (grid[x, y] == null) {
                        SpawnNewPiece(x, y);
                    }
                }
            }
        }

        public bool IsResolving() {
            return isResolving;
        }

        /// <summary>
        /// Instantiates random prefabs straight at their cells, with no Init call, no drop-in move
        /// and no entry in the grid array. These pieces therefore take no part in swaps or matches.
        /// A null prefab entry leaves a gap.
        /// </summary>
        public void GeneratePreviewGrid() {
            ClearGrid();
            if (piecePrefabs == null || piecePrefabs.Length == 0) return;
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    int typePicked = Random.Range(0, piecePrefabs.Length);
                    Match3Piece prefab = piecePrefabs[typePicked];
                    if (prefab == null) continue;
                    Match3Piece nextPiece = Object.Instantiate(prefab, GetWorldPosition(x, y), Quaternion.identity, gridOrigin);
                    nextPiece.gameObject.name = $"Preview_{x}_{y}";
                }
            }
        }

        /// <summary>
        /// Collects the children first, then destroys them. Object.Destroy takes effect at the end
        /// of the frame, so the pieces stay visible until then, while the array is emptied at once.
        /// Without gridOrigin nothing is destroyed and the array is left untouched.
        /// </summary>
        public void ClearGrid() {
            if (gridOrigin == null) return;
            var toDestroy = new List<GameObject>();
            foreach (Transform child in gridOrigin)
                toDestroy.Add(child.gameObject);
            foreach (var go in toDestroy)
                Object.Destroy(go);
            if (grid != null) {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        grid[x, y] = null;
            }
        }
    }
}
