/*
 * Mirrors this component's enabled state onto a target GameObject: enabling activates the target,
 * and disabling deactivates it.
 */
using UnityEngine;

namespace torrirex.common
{
    public class SyncActiveState : MonoBehaviour
    {
        public GameObject target;

        private void OnEnable()
        {
            target.SetActive(true);
        }
        
        private void OnDisable()
        {
            target.SetActive(false);
        }
    }
}
