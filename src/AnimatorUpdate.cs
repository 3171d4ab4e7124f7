/*
 * Advances an Animator and an optional RigBuilder outside Play mode. When the application is not
 * playing and updateInEditMode is set, each Update steps the animator and then evaluates the rig,
 * both by Time.deltaTime.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;

[ExecuteInEditMode] 
public class AnimatorUpdate : MonoBehaviour {
    public Animator animator;
    public RigBuilder rigBuilder;
    public bool updateInEditMode = false;

    private void OnEnable() {
        // Falls back to an Animator on this object only when none is assigned in the Inspector.
        if (animator == null)
            animator = GetComponent<Animator>();
    }

    private void Update() {
        if (!Application.isPlaying && updateInEditMode) {
            _Update();
        }
    }

    private void _Update(){
        if (animator != null) {
            animator.Update(Time.deltaTime);
        }
        
        // if we have a rig builder, update it too
        if (rigBuilder != null) {
            rigBuilder.Evaluate(Time.deltaTime);
        }
    }
}
