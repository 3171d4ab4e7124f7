/*
 * A Subscene owns a camera that renders either into a RenderTexture, shown by registered
 * SubsceneDisplays, or, when soloed, straight to the screen. A static owner field allows only one
 * solo Subscene at a time. Going solo disables every other camera and records whether each was
 * enabled; those states are restored when solo ends. Pointer positions are mapped from the screen
 * through the displays into this camera's pixel space, following parent subscenes first.
 * ApplyLayer puts the hierarchy, its lights and the camera on a single layer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace torrirex.common
{
    public class Subscene : MonoBehaviour
    {
        public Camera camera;
        public RenderTexture renderTexture;
        [Tooltip("Send this camera to the game view / screen (targetTexture cleared). RenderTexture stays assigned for when Solo is off.")]
        [SerializeField] private bool solo;

        public bool Solo
        {
            get => solo;
            set
            {
                // Assigning the same value returns early, so it does not re-scan cameras or notify
                // displays.
                if (solo == value) return;
                solo = value;
                ApplySoloAndRouting();
            }
        }
        public int layer;
        
        public bool RendersToDisplayTexture => !solo && renderTexture != null;

        public IReadOnlyList<SubsceneDisplay> Displays => _displays;

        private readonly List<SubsceneDisplay> _displays = new List<SubsceneDisplay>();

        internal void RegisterDisplay(SubsceneDisplay display)
        {
            // Nulls and duplicates are ignored, so a display that enables twice is listed once.
            if (display != null && !_displays.Contains(display))
                _displays.Add(display);
        }

        internal void UnregisterDisplay(SubsceneDisplay display)
        {
            _displays.Remove(display);
        }

        /// <summary>
        /// True when pointer input is used as is — this subscene is soloed,
        /// or it has no RenderTexture to be shown through.
        /// </summary>
        public bool IsTopLevel => solo || renderTexture == null;
        
        /// <summary>
        /// Shared by all Subscene instances; it names the one instance whose solo is in effect.
        /// </summary>
        private static Subscene _soloOwner;

        /// <summary>Set while relinquishing Solo in <see cref="RelinquishSolo"/> so <see cref="ApplySoloAndRouting"/> is not re-entered.</summary>
        private bool _suspendSoloCallbacks;
        /// <summary>
        /// Holds each camera muted by solo and whether it was enabled beforehand. The first
        /// recorded value is kept, so a camera that is already muted is not recorded as disabled.
        /// </summary>
        private readonly Dictionary<Camera, bool> _soloMutedPeerCameras = new Dictionary<Camera, bool>();

        public static Subscene FindContaining(GameObject go)
        {
            if (go == null) return null;
            return go.GetComponentInParent<Subscene>();
        }

        private void OnEnable() => ApplySoloAndRouting();

        private void OnDisable()
        {
            // Disabling the solo owner gives back the peer cameras' enabled states and frees
            // ownership.
            if (_soloOwner == this)
                ClearExclusiveSoloOwner();
            ApplyCameraTargetTextureOnly();
        }

        /// <summary>Apply Solo exclusivity, camera.targetTexture, and refresh registered SubsceneDisplays.</summary>
        public void ApplySoloAndRouting()
        {
            if (_suspendSoloCallbacks) return;

            if (solo)
            {
                // The previous owner gives up first, so the cameras it muted (possibly including
                // this one) are restored before this owner records their states.
                if (_soloOwner != null && _soloOwner != this)
                    _soloOwner.RelinquishSolo();
                BecomeSoloOwner();
            }
            else if (_soloOwner == this)
            {
                ClearExclusiveSoloOwner();
            }

            ApplyCameraTargetTextureOnly();
            NotifyDisplaysRoutingChanged();
        }

        private void BecomeSoloOwner()
        {
            _soloOwner = this;
            // Without a camera, ownership is still taken, but no peers are muted.
            if (camera == null) return;

            // Restores and clears any earlier mute record, so re-applying solo (e.g. from
            // OnEnable) snapshots the real states again.
            ReleasePeerCameraMute();

            // Includes inactive objects, so every camera in the loaded scenes is muted, including
            // those of other subscenes.
            foreach (var peer in Object.FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (peer == null || peer == camera) continue;
                if (!_soloMutedPeerCameras.ContainsKey(peer))
                    _soloMutedPeerCameras[peer] = peer.enabled;
                peer.enabled = false;
            }
        }

        private void RelinquishSolo()
        {
            _suspendSoloCallbacks = true;
            try
            {
                // Writes the field, not the property, so the setter's routing pass does not run on
                // the old owner.
                solo = false;
                ReleasePeerCameraMute();
                ApplyCameraTargetTextureOnly();
                NotifyDisplaysRoutingChanged();
            }
            finally
            {
                _suspendSoloCallbacks = false;
            }
            // Cleared after the guarded block; the caller sets itself as owner right after.
            _soloOwner = null;
        }

        private void ClearExclusiveSoloOwner()
        {
            ReleasePeerCameraMute();
            _soloOwner = null;
        }

        private void ReleasePeerCameraMute()
        {
            foreach (var kvp in _soloMutedPeerCameras)
            {
                if (kvp.Key != null)
                    kvp.Key.enabled = kvp.Value;
            }
            _soloMutedPeerCameras.Clear();
        }

        private RenderTexture ExpectedCameraTargetTexture()
        {
            // Uses the same condition as IsTopLevel: a top-level subscene's camera renders to the
            // screen.
            return (solo || renderTexture == null) ? null : renderTexture;
        }

        /// <summary>Only fixes desync; does not re-apply Solo exclusivity or notify displays.</summary>
        private void ApplyCameraTargetTextureOnly()
        {
            if (camera == null) return;
            var expected = ExpectedCameraTargetTexture();
            // Assigns only on change, so an unchanged target is not reassigned every frame.
            if (camera.targetTexture != expected)
                camera.targetTexture = expected;
        }

        private void NotifyDisplaysRoutingChanged()
        {
            foreach (var d in _displays)
            {
                if (d != null) d.RefreshFromSource();
            }
        }

        public void SyncCameraTarget()
        {
            ApplyCameraTargetTextureOnly();
        }

        // Some code pull scene properties late in same frame...
        private void LateUpdate()
        {
            // In play mode this runs every frame and undoes any change to camera.targetTexture
            // made earlier in the frame.
            if (Application.isPlaying)
                ApplyCameraTargetTextureOnly();
        }

        /// <summary>
        /// Pointer position in this subscene's camera coordinate space (pixels, scene's own camera.pixelRect).
        /// Maps through a registered SubsceneDisplay when rendering into a RenderTexture.
        /// Top-level scenes return Input.mousePosition directly.
        /// </summary>
        public bool TryGetPointerPixels(out Vector2 pixels)
        {
            // Starts from the raw mouse position, which the early returns below hand back as is.
            pixels = Input.mousePosition;
            if (IsTopLevel) return true;

            if (_displays.Count == 0)
            {
                Debug.LogWarning($"[Subscene '{name}'] No SubsceneDisplays registered — falling back to raw Input.mousePosition.", this);
                return true;
            }

            foreach (var display in _displays)
            {
                // The first display that has the pointer inside it wins. Each display reads the
                // pointer through its own parent subscene, so nested subscenes are resolved in a
                // chain.
                if (display != null && display.TryGetPointerInSourceSpace(out var transformed))
                {
                    pixels = transformed;
                    return true;
                }
            }

            // Pointer is not over any display.
            // Keep the first display's mapping rather than flipping to Input.mousePosition, which would fling cursor way off in space.
            foreach (var display in _displays)
            {
                if (display != null)
                {
                    // Returns false, but pixels keeps the first display's mapping, which may lie
                    // outside the texture. If that display cannot map at all, pixels keeps the
                    // pointer position it started from.
                    display.TryGetPointerInSourceSpace(out pixels);
                    return false;
                }
            }

            // Reached only when every registered entry is null; pixels is still the raw mouse
            // position.
            return false;
        }

        /// <summary>
        /// Pointer in this scene's camera normalized space (0..1 over pixelRect) from the given pointer pixels.
        /// </summary>
        public static Vector2 PointerPixelsToNormalized(Camera cam, Vector2 pixels)
        {
            if (cam == null) return Vector2.zero;
            var r = cam.pixelRect;
            // The 1e-6 floor avoids dividing by zero for an empty rect. Example: pixelRect (0, 0,
            // 800, 600) and pixels (400, 150) give (0.5, 0.25).
            var w = Mathf.Max(1e-6f, r.width);
            var h = Mathf.Max(1e-6f, r.height);
            return new Vector2(
                (pixels.x - r.xMin) / w,
                (pixels.y - r.yMin) / h
            );
        }

        public void ApplyLayer()
        {
            // The callback sets each visited transform's layer and limits any Light on it to that
            // layer alone.
            transform.ApplyDFS(t =>
            {
                t.gameObject.layer = layer;
                if (t.TryGetComponent<Light>(out var light))
                {
                    // Example: layer 8 gives mask 256, so the light affects only objects on layer
                    // 8.
                    light.cullingMask = 1 << layer;
                }
                return false;
            });
            if (camera != null)
            {
                // The camera and its URP volume mask both see only this layer, so objects and
                // post-processing volumes on other layers are left out.
                camera.cullingMask = 1 << layer;
                if (camera.TryGetComponent<UniversalAdditionalCameraData>(out var cameraData))
                {
                    cameraData.volumeLayerMask = 1 << layer;
                }
            }
        }
    }
    
    public static class SubsceneExtensions
    {
        /// <summary>
        /// A null subscene counts as top level, so code outside any subscene gets screen input.
        /// </summary>
        public static bool IsTopLevel(this Subscene s) => s == null || s.IsTopLevel;

        /// <summary>
        /// Convenience: pointer in this subscene's camera pixel space.
        /// </summary>
        public static Vector2 GetPointerPixels(this Subscene s)
        {
            if (s.IsTopLevel()) return Input.mousePosition;
            // The success flag is ignored; pixels holds the best mapping found even when the
            // pointer is off every display.
            s.TryGetPointerPixels(out var pixels);
            return pixels;
        }

        /// <summary>
        /// Convenience: pointer normalized (0..1) in this subscene's camera space.
        /// </summary>
        public static Vector2 GetPointerNormalized(this Subscene s)
        {
            var pixels = s.GetPointerPixels();
            // A null subscene is measured against Camera.main.
            var cam = s != null ? s.camera : Camera.main;
            return Subscene.PointerPixelsToNormalized(cam, pixels);
        }
    }
}
