using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using torrirex.common;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using Xunit;

// Jobs J1–J10: animator helpers, the gizmo mesh, inspector-button methods, transform tools,
// Utility and the settings assets.
public class AnimationToolsTests
{
    /// <summary>
    /// Tolerance for float comparisons against computed times, positions and scales.
    /// </summary>
    const float Eps = 1e-4f;

    [Fact]
    public void J1_AnimateInEditMode()
    {
        Host.Reset();
        Host.Playing = false;
        var preview = new GameObject("Preview").AddComponent<AnimateInEditMode>();
        var animator = preview.GetComponent<Animator>();
        // Edit mode with updateEveryFrame still false: two frames leave the animator untouched.
        Host.Run(0.1f, 0.05f);
        Assert.Equal(0f, animator.playbackTime);
        preview.updateEveryFrame = true;
        Host.Run(0.15f, 0.05f);
        // Three 0.05 s frames add 0.03, so the edit-mode step is 0.01 per frame whatever deltaTime
        // is.
        Assert.Equal(0.03f, animator.playbackTime, Eps);
        // In play mode the animator's own pass adds the frame's deltaTime on top.
        Host.Playing = true;
        Host.Run(0.1f, 0.05f);
        // Two play-mode frames each add the 0.01 step plus the 0.05 deltaTime: 0.03 + 0.12 = 0.15.
        Assert.Equal(0.03f + 2 * (0.01f + 0.05f), animator.playbackTime, Eps);
    }

    [Fact]
    public void J2_AnimatorUpdate_edit_mode_only()
    {
        Host.Reset();
        Host.Playing = false;
        var go = new GameObject("Rigged");
        var animator = go.AddComponent<Animator>();
        var rig = go.AddComponent<RigBuilder>();
        var updater = go.AddComponent<AnimatorUpdate>();
        updater.rigBuilder = rig;
        var ik = go.AddComponent<SetIKTarget>();
        ik.goal = AvatarIKGoal.RightHand;
        ik.positionTarget = new GameObject("Target").transform;
        ik.positionTarget.position = new Vector3(1, 2, 3);
        // With updateInEditMode off, one edit-mode frame must not advance the animator, evaluate
        // the rig or apply any IK weight.
        Host.Frame(0.05f);
        Assert.Equal((0f, 0, 0f), (animator.playbackTime, rig.evaluations, animator.GetIKPositionWeight(ik.goal)));
        updater.updateInEditMode = true;
        // Two edit-mode frames: the updater advances the animator by deltaTime, evaluates the rig
        // once per frame for a summed 0.1, and lets SetIKTarget write its goal.
        Host.Run(0.1f, 0.05f);
        Assert.Equal(new Vector3(1, 2, 3), animator.GetIKPosition(ik.goal)); // the edit-mode IK preview
        // The updater finds the Animator on its own object; the test never assigns it.
        Assert.Same(animator, updater.animator);
        Assert.Equal(0.1f, animator.playbackTime, Eps);
        Assert.Equal(2, rig.evaluations);
        Assert.Equal(0.1f, rig.evaluatedTime, Eps);
        Host.Playing = true;
        // In play mode the animator reaches 0.2 on its own, and the unchanged evaluation count
        // shows the updater no longer steps the rig.
        Host.Run(0.1f, 0.05f);
        Assert.Equal(0.2f, animator.playbackTime, Eps); // the animator pass alone
        Assert.Equal(2, rig.evaluations);
    }

    [Fact]
    public void J3_LimitAnimatorFramerate()
    {
        Host.Reset();
        var go = new GameObject("Sprite");
        var animator = go.AddComponent<Animator>();
        go.AddComponent<LimitAnimatorFramerate>().fps = 7f;
        var seen = new List<float>();
        // Forty 0.023 s frames against a 7 fps limit, whose step is 1/7 ≈ 0.1429 s.
        for (int i = 0; i < 40; i++) { Host.Frame(0.023f); seen.Add(animator.playbackTime); }
        // Keeps only the indices where playbackTime jumped.
        var steps = Enumerable.Range(1, 39).Where(i => seen[i] - seen[i - 1] > Eps).ToList();
        // Frame 6 reaches 0.161 s and steps, keeping 0.018; later steps fall where the total first
        // passes 2/7, 3/7 and so on, e.g. 2/7 = 0.2857 at 13 × 0.023, index 12, while dropping the
        // leftover would give 6, 13, 20.
        Assert.Equal(new[] { 6, 12, 18, 24, 31, 37 }, steps); // the leftover carries
        Assert.All(steps, i => Assert.Equal(1f / 7f, seen[i] - seen[i - 1], Eps));
        // Speed 0 stops the animator's own pass from moving it, so only the six stepped jumps of
        // 1/7 count, ending at 6/7.
        Assert.Equal(0f, animator.speed);
        Assert.Equal(6f / 7f, seen[^1], Eps);
    }

    [Fact]
    public void J4_SetIKTarget()
    {
        Host.Reset();
        var ik = new GameObject("Boxer").AddComponent<SetIKTarget>();
        var animator = ik.GetComponent<Animator>();
        ik.goal = AvatarIKGoal.RightFoot;
        ik.weight = 0.7f;
        ik.hintWeight = 0.4f;
        ik.positionTarget = new GameObject("Target").transform;
        ik.positionTarget.position = new Vector3(1, 2, 3);
        ik.rotationTarget = ik.positionTarget;
        ik.positionTarget.rotation = Quaternion.Euler(0, 90, 0);
        ik.positionHint = new GameObject("Knee").transform;
        ik.positionHint.position = new Vector3(0, 1, 1);
        // One frame lets the IK pass copy the targets, weights and the knee hint for the right
        // foot.
        Host.Frame();
        var g = AvatarIKGoal.RightFoot;
        Assert.Equal(new Vector3(1, 2, 3), animator.GetIKPosition(g));
        Assert.Equal(ik.rotationTarget.rotation, animator.GetIKRotation(g));
        // The single weight field feeds both the position weight and the rotation weight.
        Assert.Equal((0.7f, 0.7f), (animator.GetIKPositionWeight(g), animator.GetIKRotationWeight(g)));
        Assert.Equal(new Vector3(0, 1, 1), animator.GetIKHintPosition(AvatarIKHint.RightKnee));
        Assert.Equal(0.4f, animator.GetIKHintPositionWeight(AvatarIKHint.RightKnee));
        ik.positionTarget.position = Vector3.zero;
        ik.isActive = false;
        // With isActive false the moved target is ignored and the last applied IK position stays.
        Host.Frame();
        Assert.Equal(new Vector3(1, 2, 3), animator.GetIKPosition(g));

        // Each goal maps to the elbow or knee hint on its own side.
        Assert.Equal(new[] { AvatarIKHint.LeftElbow, AvatarIKHint.RightElbow, AvatarIKHint.LeftKnee },
            new[] { AvatarIKGoal.LeftHand, AvatarIKGoal.RightHand, AvatarIKGoal.LeftFoot }.Select(SetIKTarget.GetHintForGoal));
        // A value outside the four goals throws a plain Exception whose message mentions an
        // unknown goal.
        Assert.Contains("Unknown goal", Assert.Throws<Exception>(() => SetIKTarget.GetHintForGoal((AvatarIKGoal)7)).Message);
    }

    [Fact]
    public void J5_ShowInEditor()
    {
        Host.Reset();
        Host.Playing = false;
        // The shape sits under a parent scaled by 2, so its world position is 2 × (1, 0, 0) = (2,
        // 0, 0) and its lossy scale (2, 2, 2), the values each gizmo call must carry.
        var go = Node("Shape", Node("Parent")).gameObject;
        go.transform.parent.localScale = new Vector3(2, 2, 2);
        go.transform.localPosition = new Vector3(1, 0, 0);
        go.transform.localRotation = Quaternion.Euler(0, 90, 0);
        var show = go.AddComponent<ShowInEditor>();
        show.color = Color.red;
        var filter = go.AddComponent<MeshFilter>();
        filter.sharedMesh = new Mesh { name = "Cube" };
        // Three gizmo passes: wireframe on, wireframe off, then no mesh; the last draws nothing,
        // which leaves two calls.
        Host.DrawGizmos();
        show.wireframe = false;
        Host.DrawGizmos();
        filter.sharedMesh = null;
        Host.DrawGizmos();
        var tail = $"Cube {new Vector3(2, 0, 0)} {go.transform.rotation.eulerAngles} {new Vector3(2, 2, 2)} {Color.red}";
        Assert.Equal(new[] { "WireMesh " + tail, "Mesh " + tail }, Gizmos.calls);
    }

    /// <summary>
    /// Invokes a private instance method by name, for inspector-button handlers the test cannot
    /// call directly.
    /// </summary>
    static object CallPrivate(object target, string name, params object[] args) =>
        target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

    [Fact]
    public void J6_ButtonTest_and_SoftBones()
    {
        Host.Reset();
        var buttons = new GameObject("Buttons").AddComponent<ButtonTest>();
        CallPrivate(buttons, "DoButton");
        // Type.Missing lets the optional second parameter take its declared default, which the log
        // shows as the default value.
        CallPrivate(buttons, "DoButtonWithParameters", new Vector3(1, 2, 3), Type.Missing);
        Assert.Equal(new[] { "Log: Button clicked!", "Log: Button with parameters: (1.00, 2.00, 3.00) default value" }, Host.Logs);

        var soft = new GameObject("Soft").AddComponent<SoftBones>();
        var bodies = Enumerable.Range(0, 3).Select(i =>
        {
            var bone = Node("Bone" + i, soft.transform);
            // Bones sit at x = 0, 1 and 4, so each pair is a different distance apart.
            bone.position = new Vector3(i * i, 0, 0);
            return bone.gameObject.AddComponent<Rigidbody>();
        }).ToArray();
        CallPrivate(soft, "Setup");
        // Setup runs twice; six joints, two per body, show the second run adds no duplicates.
        CallPrivate(soft, "Setup");
        Assert.Equal(6, soft.GetComponentsInChildren<SpringJoint>().Length);
        foreach (var rb in bodies)
        {
            Assert.Equal(100f, rb.linearDamping);
            var own = rb.GetComponents<SpringJoint>();
            // Each body gets one joint per other body, in child order, and none to itself.
            Assert.Equal(bodies.Where(o => o != rb), own.Select(j => j.connectedBody));
            foreach (var j in own)
            {
                Assert.Equal((1000f, 100f, 0f), (j.spring, j.damper, j.minDistance));
                // maxDistance is the rest distance minus 0.1, e.g. bones 0 and 2 at distance 4 get
                // 3.9.
                Assert.Equal(Vector3.Distance(rb.position, j.connectedBody.position) - 0.1f, j.maxDistance, Eps);
            }
        }
    }

    static Transform Node(string name, Transform parent = null)
    {
        var t = new GameObject(name).transform;
        // worldPositionStays false keeps the local values, and a null parent leaves the node at
        // the root.
        t.SetParent(parent, false);
        return t;
    }

    // TransformExtensions is internal to the scripts' assembly.
    static object Ext(string name, params object[] args) =>
        typeof(Utility).Assembly.GetType("TransformExtensions").GetMethod(name).Invoke(null, args);

    /// <summary>
    /// Compares vectors by distance rather than exactly, since transform math leaves rounding
    /// error.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < Eps, $"{expected} != {actual}");

    [Fact]
    public void J7_TransformData()
    {
        Host.Reset();
        var from = Node("From", Node("A"));
        from.parent.localScale = new Vector3(3, 3, 3);
        from.localPosition = new Vector3(1, 2, 3);
        from.localRotation = Quaternion.Euler(0, 45, 0);
        from.localScale = new Vector3(2, 1, 1);
        // The snapshot takes local position, rotation and scale now; the reset of the source on
        // the next line must not reach it.
        var snap = new TransformData(from);
        from.localPosition = Vector3.zero;
        var to = Node("To", Node("B"));
        to.parent.position = new Vector3(10, 0, 0);
        // Only local values are written, so the target ends at B's (10, 0, 0) + (1, 2, 3) = (11,
        // 2, 3), and A's scale of 3 has no effect.
        snap.CopyToTransform(to);
        Assert.Equal((new Vector3(1, 2, 3), Quaternion.Euler(0, 45, 0), new Vector3(2, 1, 1)), (to.localPosition, to.localRotation, to.localScale));
        Near(new Vector3(11, 2, 3), to.position);
        // The static copy reads the source as it is now, with localPosition already zero.
        TransformData.CopyTransform(from, to);
        Assert.Equal(Vector3.zero, to.localPosition);
    }

    [Fact]
    public void J8_TransformExtensions()
    {
        Host.Reset();
        var root = Node("Root");
        root.localScale = new Vector3(2, 4, 2);
        var a = Node("A", root);
        var deep = Node("X", Node("B", a));
        var shallow = Node("X", Node("C", root));
        // The search includes the root and is breadth first: X under C at depth 2 wins over X
        // under A/B at depth 3, and a missing name gives null.
        Assert.Same(shallow, Ext("FindDeep", root, "X"));
        Assert.Same(root, Ext("FindDeep", root, "Root"));
        Assert.Null(Ext("FindDeep", root, "Nope"));

        var seen = new List<string>();
        // ApplyBFS visits level by level, stops at the first node for which the function returns
        // true and returns true, so X under C is never reached.
        Assert.True((bool)Ext("ApplyBFS", root, (Func<Transform, bool>)(t => { seen.Add(t.name); return t.name == "B"; })));
        Assert.Equal(new[] { "Root", "A", "C", "B" }, seen);
        // A leaf whose check fails gives false.
        Assert.False((bool)Ext("ApplyBFS", deep, (Func<Transform, bool>)(t => false)));
        seen.Clear();
        Assert.True((bool)Ext("ApplyDFS", root, (Func<Transform, bool>)(t => { seen.Add(t.name); return t.name == "A"; })));
        Assert.Equal(new[] { "Root", "A" }, seen); // stops at the first true

        a.localPosition = new Vector3(1, 1, 1);
        // Under a root scaled (2, 4, 2), a world scale of (1, 2, 3) needs local (0.5, 0.5, 1.5);
        // the world position (2, 4, 2) = root scale × (1, 1, 1) must not move.
        Ext("SetLossyScale", a, new Vector3(1, 2, 3));
        Near(new Vector3(1, 2, 3), a.lossyScale);
        Near(new Vector3(0.5f, 0.5f, 1.5f), a.localScale);
        Near(new Vector3(2, 4, 2), a.position);

        var box = Node("Box");
        box.position = new Vector3(0, 5, 0);
        box.rotation = Quaternion.Euler(0, 90, 0);
        box.localScale = new Vector3(2, 1, 1);
        // The local centre (1, 0, 0) scales to (2, 0, 0), the 90° yaw turns it to (0, 0, -2), and
        // adding (0, 5, 0) gives the result; size (2, 4, 6) scales to (4, 4, 6) and the yaw swaps
        // x and z to (6, 4, 4).
        var b = (Bounds)Ext("TransformBounds", box, new Bounds(new Vector3(1, 0, 0), new Vector3(2, 4, 6)));
        Near(new Vector3(0, 5, -2), b.center);
        Near(new Vector3(6, 4, 4), b.size);
    }

    [Fact]
    public void J9_Utility()
    {
        Host.Reset();
        Time.timeScale = 0.5f;
        bool fired = false;
        // With timeScale 0.5 the 1 s timeout needs 2 s of frames: 1.9 s is too early and 2.1 s is
        // late enough.
        Utility.SetTimeout(new GameObject().AddComponent<ButtonTest>(), () => fired = true, 1f);
        Host.Run(1.9f, 0.1f);
        Assert.False(fired);
        Host.Run(0.2f, 0.1f);
        Assert.True(fired);

        var box = new Bounds(new Vector3(1, 2, 3), new Vector3(1, 2, 3));
        var rect = new Rect(-1, 2, 4, 2);
        var noise = new List<float>();
        for (int i = 0; i < 300; i++)
        {
            var p = Utility.RandomPointInBounds(box);
            Assert.True(box.Contains(p));
            var s = Utility.RandomPointOnBounds(box);
            Assert.True(box.Contains(s));
            // A surface point has at least one coordinate exactly on the box's min or max.
            Assert.Contains(true, new[] { 0, 1, 2 }.Select(k => s[k] == box.min[k] || s[k] == box.max[k]));
            var q = Utility.RandomPointOnRectPerimeter(rect);
            // The nearest edge is at distance 0, none is crossed.
            Assert.InRange(Mathf.Min(Mathf.Min(q.x - rect.xMin, rect.xMax - q.x), Mathf.Min(q.y - rect.yMin, rect.yMax - q.y)), -Eps, Eps);
            // Noise is sampled at scaled, uneven coordinates so the 300 values spread out; they
            // must stay within [0, 1] and vary by more than 0.1.
            noise.Add(Utility.PerlinNoise3D(p.x * 3.7f, p.y * 1.3f, p.z * 2.1f));
        }

        Assert.All(noise, n => Assert.InRange(n, 0f, 1f));
        Assert.True(noise.Max() - noise.Min() > 0.1f);
        // The boxes span -5.5 to -4.5 on each axis and (-2, -9, -4) to (0, -7, -2), so the union
        // runs from (-5.5, -9, -5.5) to (0, -4.5, -2).
        var u = Utility.UnionOfBounds(new[] { new Bounds(new Vector3(-5, -5, -5), Vector3.one), new Bounds(new Vector3(-1, -8, -3), new Vector3(2, 2, 2)) });
        Near(new Vector3(-5.5f, -9, -5.5f), u.min);
        Near(new Vector3(0, -4.5f, -2), u.max);

        // Min x -2 and min y 3 give the corner; the width is 4 - (-2) = 6 and the height 5 - 3 =
        // 2.
        var r = Utility.BoundingRect(new[] { new Vector2(1, 5), new Vector2(-2, 3), new Vector2(4, 4) });
        Assert.Equal((-2f, 3f, 6f, 2f), (r.x, r.y, r.width, r.height));
        // An empty point list throws rather than returning an empty rect.
        Assert.Throws<InvalidOperationException>(() => Utility.BoundingRect(new Vector2[0]));
    }

    [Fact]
    public void J10_asset_defaults()
    {
        Host.Reset();
        var ramp = ScriptableObject.CreateInstance<RampAsset>();
        // These are the defaults of a fresh ramp asset, which also carries CreateAssetMenu so it
        // can be created from the editor menu.
        Assert.Equal((false, 16, true), (ramp.up, ramp.size, ramp.overwriteExisting));
        Assert.NotNull(ramp.gradient);
        Assert.True(Attribute.IsDefined(typeof(RampAsset), typeof(CreateAssetMenuAttribute)));
        Assert.Equal(100f, ScriptableObject.CreateInstance<Shapes2DPrefs>().pixelsPerUnit);
    }
}
