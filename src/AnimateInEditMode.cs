/*
 * Steps the Animator on the same object forward on every Update while updateEveryFrame is set, in
 * edit mode as well as Play mode.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[ExecuteAlways]
public class AnimateInEditMode : MonoBehaviour {
    Animator animator;
    public bool updateEveryFrame;

    void OnEnable() {
        animator = GetComponent<Animator>();
    }

    private void Update() {
        if (updateEveryFrame) {
            Refresh();
        }
    }
    
    /// <summary>
    /// Uses a fixed 0.01 second step instead of Time.deltaTime.
    /// </summary>
    void Refresh() {
        // update animator every editor frame
        animator.Update(1f/100f);
    }
}
