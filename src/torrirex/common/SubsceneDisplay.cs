/*
 * Shows a Subscene's RenderTexture in a UI RawImage and maps pointer positions on that image back
 * to the subscene's texture pixels. On enable it registers with its source, which calls
 * RefreshFromSource whenever routing changes; the image is hidden while the source is solo or has
 * no texture. The incoming pointer is read through the subscene that holds this display's canvas,
 * if any, so nested displays map in a chain. Raycast passes UI raycasts into the source's
 * SubsceneRaycasters using the mapped position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace torrirex.common
{
    [ExecuteAlways]
    public class SubsceneDisplay : MonoBehaviour
    {
        public Subscene source;
        public RawImage target;

        private void OnEnable()
        {
            // Falls back to a RawImage on the same object.
            if (target == null)
            {
                target = GetComponent<RawImage>();
            }

            if (source == null)
            {
                Debug.LogError("[SubsceneDisplay] Source Subscene not assigned.", this);
                // Returning here leaves the display unregistered, so the source never refreshes it
                // or maps pointers through it.
                return;
            }
            if (target == null)
            {
                Debug.LogError("[SubsceneDisplay] Target RawImage not found.", this);
                return;
            }

            source.RegisterDisplay(this);
            RefreshFromSource();
        }

        private void OnDisable()
        {
            // Unregistering stops the source from trying this display in TryGetPointerPixels.
            source?.UnregisterDisplay(this);
        }

        internal void RefreshFromSource()
        {
            if (target == null || source == null) return;
            var show = source.RendersToDisplayTexture;
            // When nothing should be shown, the texture is cleared and the image disabled rather
            // than left showing a stale frame.
            target.texture = show ? source.renderTexture : null;
            target.enabled = show;
        }

        /// <summary>
        /// The <see cref="Subscene"/> that actually contains this display's canvas,
        /// or null if it's on the top-level scene.
        /// </summary>
        public Subscene ResolveParentSubscene()
        {
            // A canvas with no worldCamera, or a camera outside any Subscene, counts as top level.
            var canvas = target != null ? target.canvas : null;
            var cam = canvas != null ? canvas.worldCamera : null;
            return cam != null ? cam.GetComponentInParent<Subscene>() : null;
        }

        private Vector2 ResolveInputPointer()
        {
            var parent = ResolveParentSubscene();
            // For a nested display, the parent's GetPointerPixels maps through the parent's own
            // displays first, so the depth of nesting is followed step by step.
            return parent != null ? parent.GetPointerPixels() : Input.mousePosition;
        }
        
        public bool TryGetPointerInSourceSpace(out Vector2 sourcePixels)
        {
            return TryMapPointer(ResolveInputPointer(), out sourcePixels);
        }

        public bool TryMapPointer(Vector2 inputPointer, out Vector2 sourcePixels)
        {
            sourcePixels = inputPointer; // Pass-through if needed
            if (target == null || source == null || source.camera == null || !source.RendersToDisplayTexture || source.renderTexture == null)
                return false;

            var canvas = target.canvas;
            if (canvas == null) return false;
            var rt = target.rectTransform;
            var cam = canvas.worldCamera;
            // Uses the canvas's camera for the conversion, matching how the image is drawn.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, inputPointer, cam, out var local))
                return false;

            // Example: rect xMin -100, width 200, local.x 0 gives normX 0.5; on a 512-wide texture
            // that is 256 px.
            var normX = (local.x - rt.rect.xMin) / rt.rect.width;
            var normY = (local.y - rt.rect.yMin) / rt.rect.height;

            sourcePixels = new Vector2(normX * source.renderTexture.width, normY * source.renderTexture.height);
            // Points off the image still get scaled pixels, but the method returns false for them.
            return normX >= 0f && normX <= 1f && normY >= 0f && normY <= 1f;
        }

        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // The event position is used directly rather than through ResolveInputPointer, so it
            // must already be in this display's canvas screen space.
            if (!TryMapPointer(eventData.position, out var pixels)) return;
            foreach (var raycaster in source.GetComponentsInChildren<BaseRaycaster>())
            {
                if (raycaster is SubsceneRaycaster subsceneRaycaster)
                {
                    // Each raycaster gets a fresh event that carries only the mapped position.
                    var subsceneEvent = new PointerEventData(EventSystem.current) { position = pixels };
                    subsceneRaycaster.RaycastWithinSubscene(subsceneEvent, resultAppendList);
                }
                else
                {
                    Debug.LogWarning($"[SubsceneDisplay] '{raycaster.name}' is a {raycaster.GetType().Name}, not a SubsceneRaycaster — raycasting may break.", raycaster);
                }
            }
        }
    }
}
