/*
 * Drives one IK goal of the Animator on this object toward optional target transforms, and can
 * also steer the matching elbow or knee hint. Unity calls OnAnimatorIK only for layers whose IK
 * pass is enabled. Each of the position, rotation and hint targets is optional; a null target
 * skips that part, leaving it as other code set it.
 */
using UnityEngine;

namespace torrirex.common
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Animator))]
    public class SetIKTarget : MonoBehaviour
    {
        public AvatarIKGoal goal;
        public Transform positionTarget;
        public Transform rotationTarget;
        public Transform positionHint;
        public float hintWeight = 1;
        public bool isActive = true;
        public float weight = 1;

        private Animator animator;

        void Start()
        {
            animator = GetComponent<Animator>();
        }

        void OnAnimatorIK(int layerIndex)
        {
            if (!isActive) return;

            if (positionTarget != null)
            {
                animator.SetIKPosition(goal, positionTarget.position);
                animator.SetIKPositionWeight(goal, weight);
            }

            if (rotationTarget != null)
            {
                animator.SetIKRotation(goal, rotationTarget.rotation);
                animator.SetIKRotationWeight(goal, weight);
            }

            if (positionHint != null)
            {
                // The hint is derived from the goal: hands map to elbows, feet to knees.
                var hint = GetHintForGoal(goal);
                animator.SetIKHintPosition(hint, positionHint.position);
                animator.SetIKHintPositionWeight(hint, hintWeight);
            }
        }

        /// <summary>
        /// Static so other code can use the same goal-to-hint mapping.
        /// </summary>
        public static AvatarIKHint GetHintForGoal(AvatarIKGoal goal)
        {
            switch (goal)
            {
                case AvatarIKGoal.LeftHand: return AvatarIKHint.LeftElbow;
                case AvatarIKGoal.RightHand: return AvatarIKHint.RightElbow;
                case AvatarIKGoal.LeftFoot: return AvatarIKHint.LeftKnee;
                case AvatarIKGoal.RightFoot: return AvatarIKHint.RightKnee;
                // Only reached by AvatarIKGoal values outside the four named members, such as
                // integers cast to the enum.
                default: throw new System.Exception("Unknown goal: " + goal);
            }
        }
    }
}
