// Stand-in for Unity's Animator and Animation, plain (no clips are sampled): an Animator keeps its
// time, advanced by Update(dt) or by the frame's animator pass (deltaTime x speed), each followed by
// OnAnimatorIK, and keeps IK goals and weights; Animation["state"] gives that state's AnimationState
// (the same one each time).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        // Seconds of animation played so far (the stand-in's record of advancing).
        public float playbackTime { get; private set; }
        readonly Dictionary<AvatarIKGoal, (Vector3 pos, Quaternion rot, float posW, float rotW)> goals =
            new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();
        readonly Dictionary<AvatarIKHint, (Vector3 pos, float w)> hints = new Dictionary<AvatarIKHint, (Vector3, float)>();

        // Evaluates the animator as Unity does: advances, then the IK pass (OnAnimatorIK).
        public void Update(float deltaTime)
        {
            playbackTime += deltaTime * speed;
            Engine.SendAll(gameObject, "OnAnimatorIK", 0);
        }

        internal static void FramePass(float dt)
        {
            foreach (var a in Engine.allComponents.OfType<Animator>().ToList())
            {
                if (!a.enabled || a.m_Destroyed || !a.gameObject.inScene || !a.gameObject.activeInHierarchy) continue;
                a.Update(dt);
            }
        }

        (Vector3 pos, Quaternion rot, float posW, float rotW) Goal(AvatarIKGoal g) =>
            goals.TryGetValue(g, out var v) ? v : (Vector3.zero, Quaternion.identity, 0f, 0f);
        public void SetIKPosition(AvatarIKGoal g, Vector3 p) { var v = Goal(g); v.pos = p; goals[g] = v; }
        public void SetIKRotation(AvatarIKGoal g, Quaternion r) { var v = Goal(g); v.rot = r; goals[g] = v; }
        public void SetIKPositionWeight(AvatarIKGoal g, float w) { var v = Goal(g); v.posW = w; goals[g] = v; }
        public void SetIKRotationWeight(AvatarIKGoal g, float w) { var v = Goal(g); v.rotW = w; goals[g] = v; }
        public Vector3 GetIKPosition(AvatarIKGoal g) => Goal(g).pos;
        public Quaternion GetIKRotation(AvatarIKGoal g) => Goal(g).rot;
        public float GetIKPositionWeight(AvatarIKGoal g) => Goal(g).posW;
        public float GetIKRotationWeight(AvatarIKGoal g) => Goal(g).rotW;
        public void SetIKHintPosition(AvatarIKHint h, Vector3 p) => hints[h] = (p, GetIKHintPositionWeight(h));
        public void SetIKHintPositionWeight(AvatarIKHint h, float w) => hints[h] = (GetIKHintPosition(h), w);
        public Vector3 GetIKHintPosition(AvatarIKHint h) => hints.TryGetValue(h, out var v) ? v.pos : Vector3.zero;
        public float GetIKHintPositionWeight(AvatarIKHint h) => hints.TryGetValue(h, out var v) ? v.w : 0f;
    }

    public class AnimationState
    {
        public string name;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out var s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }
    }
}
