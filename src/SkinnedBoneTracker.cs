/*
 * Links two boxers with a bundle of lines once both sides can be resolved, retrying every
 * LateUpdate until then. For each boxer, it finds the skinned mesh bone named like the ghost hand
 * and parents a new hook to it, keeping the visual hook's pose relative to the ghost hand. It then
 * creates bundleCount pairs of anchors under the two hooks, each pair sharing one random offset.
 * It wires each pair to targetLine or to a clone of it, then disables itself so the bundle is
 * built only once.
 */
using System;
using UnityEngine;

public class SkinnedBoneTracker : MonoBehaviour
{
    [Header("Line Connections")]
    public ConnectionLine targetLine;
    
    [Header("Bundle Settings")]
    [Tooltip("How many grouped lines to spawn from the master 'targetLine' prefab. 1 = original behavior.")]
    public int bundleCount = 3;
    [Tooltip("The triangular spread radius around the invisible physics hook.")]
    public float bundleRadius = 0.05f;

    [Header("Boxer 1 Setup")]
    public Transform ghostHandA;  
    public Transform visualHookA; 
    private SkinnedMeshRenderer _skinA;

    [Header("Boxer 2 Setup")]
    public Transform ghostHandB;  
    public Transform visualHookB; 
    private SkinnedMeshRenderer _skinB;

    private Transform _physicsHookA;
    private Transform _physicsHookB;

    void LateUpdate()
    {
        // Searches for the nearest Animator above the ghost hand, then the first
        // SkinnedMeshRenderer under it. The search repeats each frame while the result is null.
        if (_skinA == null && ghostHandA != null) 
            _skinA = ghostHandA.GetComponentInParent<Animator>()?.GetComponentInChildren<SkinnedMeshRenderer>();
        if (_skinB == null && ghostHandB != null) 
            _skinB = ghostHandB.GetComponentInParent<Animator>()?.GetComponentInChildren<SkinnedMeshRenderer>();

        if (_physicsHookA == null) _physicsHookA = SpawnPhysicsHook(ghostHandA, visualHookA, _skinA);
        if (_physicsHookB == null) _physicsHookB = SpawnPhysicsHook(ghostHandB, visualHookB, _skinB);

        if (_physicsHookA != null && _physicsHookB != null && targetLine != null)
        {
            // Each line gets its own random offset, but both of its ends use the same one, so the
            // lines run roughly parallel around the hook-to-hook axis.
            for (int i = 0; i < bundleCount; i++)
            {
                // Slightly jitter the anchor around the center spline to create bundling
                Vector2 offset = UnityEngine.Random.insideUnitCircle * bundleRadius;
                // The jitter stays in the hook's local XY plane, with no Z offset.
                Vector3 localOffset = new Vector3(offset.x, offset.y, 0);

                GameObject anchorAObj = new GameObject($"SubAnchorA_{i}");
                anchorAObj.transform.SetParent(_physicsHookA, false);
                anchorAObj.transform.localPosition = localOffset;

                GameObject anchorBObj = new GameObject($"SubAnchorB_{i}");
                anchorBObj.transform.SetParent(_physicsHookB, false);
                anchorBObj.transform.localPosition = localOffset;

                ConnectionLine currentLine;

                // The first line reuses the master; the rest are copies placed under the master's
                // parent.
                if (i == 0)
                {
                    currentLine = targetLine;
                }
                else
                {
                    // Clone the master line!
                    GameObject cloneObj = Instantiate(targetLine.gameObject, targetLine.transform.parent);
                    
                    // Remove the tracker from the clone so it never spawns its own anchors.
                    Destroy(cloneObj.GetComponent<SkinnedBoneTracker>());
                    
                    currentLine = cloneObj.GetComponent<ConnectionLine>();
                }

                currentLine.start = anchorAObj.transform;
                currentLine.end = anchorBObj.transform;
            }

            // Disabling stops LateUpdate, so anchors and clones are not recreated on later frames.
            // This happens even when bundleCount is zero.
            this.enabled = false; 
        }
    }

    Transform SpawnPhysicsHook(Transform ghostHand, Transform hook, SkinnedMeshRenderer skin)
    {
        if (ghostHand == null || hook == null || skin == null || skin.bones == null) return null;

        // Matches by name only. The ghost hand itself is rejected, so it must belong to a rig
        // other than the skinned mesh.
        Transform actualBone = Array.Find(skin.bones, b => b.name == ghostHand.name);
        if (actualBone == ghostHand || actualBone == null) return null;

        GameObject virtualHook = new GameObject("PhysHook_" + ghostHand.name);
        virtualHook.transform.SetParent(actualBone, false);
        
        // The visual hook's offset in the ghost hand's local space is reapplied in the matched
        // bone's local space. The same is done for rotation on the next line, so the hook follows
        // the skinned bone.
        virtualHook.transform.localPosition = ghostHand.InverseTransformPoint(hook.position);
        virtualHook.transform.localRotation = Quaternion.Inverse(ghostHand.rotation) * hook.rotation;

        return virtualHook.transform;
    }
}
