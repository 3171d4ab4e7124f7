/*
 * A GraphicRaycaster that acts only for a top-level subscene, or when none is set. When one of its
 * hits lands on a SubsceneDisplay, that hit is replaced by the hits found inside the displayed
 * subscene, so UI in a nested subscene gets events through the top-level raycaster.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace torrirex.common
{
    public class SubsceneRaycaster : GraphicRaycaster
    {
        [FormerlySerializedAs("microscene")]
        public Subscene subscene;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Raycasters inside a non-top-level subscene do nothing here; their graphics are
            // reached only when a display calls RaycastWithinSubscene.
            if (!subscene.IsTopLevel()) return;

            var results = new List<RaycastResult>();
            // Hits are collected in a temporary list so display hits can be swapped for nested
            // ones.
            base.Raycast(eventData, results);

            foreach (var hit in results)
            {
                if (hit.gameObject.GetComponent<SubsceneDisplay>() is { } subsceneDisplay)
                {
                    var nestedResults = new List<RaycastResult>();
                    // The nested hits come from base.Raycast via RaycastWithinSubscene and are not
                    // unwrapped again here.
                    subsceneDisplay.Raycast(eventData, nestedResults);

                    for (int i = 0; i < nestedResults.Count; i++)
                    {
                        var nested = nestedResults[i];
                        // Nested hits are reassigned to this raycaster, so the event system
                        // credits them to the top-level module.
                        nested.module = this;
                        nested.sortingLayer = hit.depth;
                        resultAppendList.Add(nested);
                    }
                }
                else
                {
                    resultAppendList.Add(hit);
                }
            }
        }

        public void RaycastWithinSubscene(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Skips the top-level check in Raycast, so a display can query this raycaster from
            // outside.
            base.Raycast(eventData, resultAppendList);
        }
    }
}
