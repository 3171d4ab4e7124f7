using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

public class BoxingTests
{
    /// <summary>
    /// Reads and writes BoxerController's private instance fields by name; the names must match the
    /// controller's fields exactly.
    /// </summary>
    static FieldInfo Fld(string f) => typeof(BoxerController).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic);
    static Transform T(BoxerController c, string f) => (Transform)Fld(f).GetValue(c);
    static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
    /// <summary>
    /// Distance check with a 1 mm default tolerance; the failure message shows the actual vector.
    /// </summary>
    static void Near(Vector3 w, Vector3 g, float tol = 1e-3f) => Assert.True(Vector3.Distance(w, g) < tol, $"{g}");
    static Transform Child(string n, Transform parent, Vector3 local, float yaw = 0f)
    {
        var t = new GameObject(n).transform;
        t.SetParent(parent, false);
        t.localPosition = local; t.localRotation = Quaternion.Euler(0f, yaw, 0f);
        return t;
    }
    static BoxCollider Box(string n, Transform parent, Vector3 centre, Vector3 size)
    {
        var box = Child(n, parent, Vector3.zero).gameObject.AddComponent<BoxCollider>();
        (box.center, box.size) = (centre, size);
        return box;
    }

    // A boxer at z facing +Z: feet 0.2 apart, hips 0.5 up, head 0.8, a body box.
    static BoxerController Boxer(string name, float z)
    {
        var root = Child(name, null, V(0f, 0f, z));
        var c = root.gameObject.AddComponent<BoxerController>();
        // Puts a named child on the boxer and stores it in the controller field of the same name.
        void P(string f, float x, float y, float fwd, float yaw = 0f) =>
            Fld(f).SetValue(c, Child(f, root, V(x, y, fwd), yaw));
        // x is -1 on the left and +1 on the right, mirroring the offsets and the 40° punch yaw.
        foreach (var (s, x) in new[] { ("left", -1f), ("right", 1f) })
        {
            P(s + "HandTarget", 0.15f * x, 0.6f, 0.1f); P(s + "HandRest", 0.15f * x, 0.6f, 0.1f);
            P(s + "HandPunch", 0.05f * x, 0.65f, 0.45f, 40f * x); P(s + "FootTarget", 0.1f * x, 0f, 0f);
        }
        // Each punch hip pose leans to the side opposite the punching hand.
        P("hipLeftPunch", 0.05f, 0.5f, 0.1f); P("hipRightPunch", -0.05f, 0.5f, 0.1f);
        P("hipRest", 0f, 0.5f, 0f); P("hipTarget", 0f, 0.5f, 0f); P("actualHipsRoot", 0f, 0.5f, 0f);
        P("head", 0f, 0.8f, 0f); P("lookAtTarget", 0f, 0.8f, 1f);
        // The body box covers x ±0.2, y 0.05 to 0.95 and z ±0.15 around the root.
        Box("Body", root, V(0f, 0.5f, 0f), V(0.4f, 0.9f, 0.3f));
        return c;
    }

    static (BoxerController a, BoxerController b) Scene(float gap)
    {
        Host.Reset();
        // The floor's top lies at y = 0, so every snapped foot should end at height 0.
        Box("Floor", null, V(0f, -0.5f, 0f), V(20f, 1f, 20f)).tag = "Floor";
        return (Boxer("A", 0f), Boxer("B", gap));
    }

    static void Brain(BoxerController c, BoxerController opponent, bool ai)
    {
        // The punch chance is pinned to 1 for every brain these tests add.
        var m = c.gameObject.AddComponent<BoxerBrain>();
        (m.opponent, m.enableAI, m.aggressionPunchChance) = (opponent, ai, 1f);
    }

    /// <summary>
    /// Callers rely on this order: indices 0 and 1 are the hands, 2 and 3 the feet, and 4 the
    /// look-at target.
    /// </summary>
    static Vector3[] Targets(BoxerController c) =>
        new[] { "leftHand", "rightHand", "leftFoot", "rightFoot", "lookAt" }.Select(f => T(c, f + "Target").position).ToArray();

    [Fact]
    public void C1_AIPunchesNearStepsTowardFarAndIdlesWhenOff()
    {
        var (a, b) = Scene(0.7f); // B's hips 0.86 away: in punchRange
        Brain(a, b, true);
        var rest = Targets(a);
        int n = 0;
        while (Targets(a).Take(2).SequenceEqual(rest.Take(2)) && n++ < 120) Host.Frame();
        Assert.True(n < 120); // a hand left its rest
        // While punching, the look-at target sits on the opponent's head.
        Near(b.Head.position, Targets(a)[4]);
        // After 0.3 s more, both hands are back at rest.
        Host.Run(0.3f);
        Near(rest[0], Targets(a)[0]); Near(rest[1], Targets(a)[1]);

        (a, b) = Scene(3f);
        Brain(a, b, true);
        rest = Targets(a);
        Host.Run(2f);
        var now = Targets(a);
        // At a 3 m gap the AI steps: within 2 s one foot has moved more than 0.1 forward while
        // both hands stayed put.
        Assert.True(Mathf.Max(now[2].z - rest[2].z, now[3].z - rest[3].z) > 0.1f);
        Assert.Equal(rest.Take(2), now.Take(2));

        (a, b) = Scene(0.7f);
        Brain(a, b, false);
        rest = Targets(a);
        Host.Run(2f);
        // With AI off nothing moves at all, even in punch range.
        Assert.Equal(rest, Targets(a));
    }

    [Fact]
    public void C2_ClicksStepOnTheFloorAndAPunchesTheHead()
    {
        var (a, b) = Scene(1.5f);
        Brain(a, b, false);
        var cam = new GameObject("Cam") { tag = "MainCamera" }.AddComponent<Camera>();
        // The camera is 6 up and looks straight down, so screen points map onto the floor below.
        cam.transform.SetPositionAndRotation(V(0f, 6f, 0.5f), Quaternion.Euler(90f, 0f, 0f));
        Box("Crate", null, V(-1f, 0.25f, 0.5f), Vector3.one * 0.5f); // untagged
        Host.Frame();
        var right = T(a, "rightFootTarget").position;
        void Click(int button, Vector3 p)
        {
            Host.MousePosition = cam.WorldToScreenPoint(p);
            // Each click presses for one frame, releases, then allows 0.35 s for the step to
            // finish.
            Host.Mouse(button, true); Host.Frame(); Host.Mouse(button, false); Host.Run(0.35f);
        }
        // A left click on the floor moves the left foot there.
        Click(0, V(0.8f, 0f, 0.5f));
        Near(V(0.8f, 0f, 0.5f), T(a, "leftFootTarget").position);
        // A right click on the untagged crate is not on floor, so the right foot stays.
        Click(1, V(-1f, 0.5f, 0.5f));
        Near(right, T(a, "rightFootTarget").position);
        Click(1, V(1f, 0f, 0.2f));
        Near(V(1f, 0f, 0.2f), T(a, "rightFootTarget").position);

        foreach (var (k, hand) in new[] { (KeyCode.A, "left"), (KeyCode.S, "right") })
        {
            // A and S punch with the left and right hand; 0.1 s is enough for the hand target to
            // reach the opponent's head.
            Host.Key(k, true); Host.Run(0.1f);
            Near(b.Head.position, T(a, hand + "HandTarget").position);
        }
    }

    [Fact]
    public void C3_PunchGoesToThePoseAndBackWhileTheArmIsKinematic()
    {
        var (a, _) = Scene(3f);
        var arm = new GameObject("ArmL").AddComponent<Rigidbody>();
        // The ragdoll's left-arm bodies must turn kinematic for the length of a left punch.
        a.gameObject.AddComponent<BoxerRagdoll>().leftArmBodies = new[] { arm };
        Host.Frame();
        Transform hand = T(a, "leftHandTarget"), pose = T(a, "leftHandPunch"), hips = a.Hips;
        Vector3 rest = hand.position, hipRest = hips.position;

        a.PunchLeft();
        Assert.True(arm.isKinematic);
        // At 0.1 s the hand target matches the punch pose in position and rotation, and the hips
        // sit at the left-punch hip pose.
        Host.Run(0.1f);
        Near(pose.position, hand.position);
        Assert.True(Quaternion.Angle(pose.rotation, hand.rotation) < 0.1f);
        Near(T(a, "hipLeftPunch").position, hips.position);
        Host.Run(0.05f);

        // A new punch cuts the old one; the arm stays kinematic.
        var point = V(0.3f, 0.9f, 0.6f);
        // At 0.15 s a second punch is aimed at a point instead of the pose.
        a.PunchLeft(point);
        Host.Run(0.1f);
        Near(point, hand.position);
        Host.Run(0.1f); // past the cut punch's end
        Assert.True(arm.isKinematic);
        Host.Run(0.1f);
        // Once the newer punch ends, hand and hips return to rest and the arm is dynamic again.
        Near(rest, hand.position); Near(hipRest, hips.position);
        Assert.False(arm.isKinematic);
    }

    [Fact]
    public void C4_StepSnapsToTheFloorArcsAndKeepsTheHipsOverTheFeet()
    {
        var (a, _) = Scene(3f);
        Box("Crate", null, V(-0.3f, 0.25f, 0.4f), Vector3.one * 0.5f); // untagged, under the step
        Host.Frame();
        Transform left = T(a, "leftFootTarget"), right = T(a, "rightFootTarget"), hipRest = T(a, "hipRest");
        var end = V(-0.3f, 0f, 0.4f);
        var mid = (left.position + end) / 2f;
        // The step is aimed 0.5 above its end; the foot lands on the tagged floor, not on the
        // untagged crate below.
        a.StepFoot(true, end + Vector3.up * 0.5f);
        Host.Run(0.15f);
        // Halfway through the 0.3 s step, the foot is at the midpoint raised 0.3 on its arc.
        Near(mid + Vector3.up * 0.3f, left.position, 0.01f);
        Host.Run(0.15f);
        Near(end, left.position);
        Host.Frame(); // the root is placed in Update, before the tweens

        // The hips root and rest pose sit 0.5 above the feet's midpoint, and the rest pose faces
        // across the line between the feet, giving a dot product of 0.
        var above = (left.position + right.position) / 2f + Vector3.up * 0.5f;
        Near(above, T(a, "actualHipsRoot").position);
        Near(above, hipRest.position);
        Assert.Equal(0f, Vector3.Dot(hipRest.forward, right.position - left.position), 4);

        // No floor tag: any collider is floor, but not the boxer's own body.
        Fld("floorTag").SetValue(a, "");
        // The target lies inside the boxer's own body box, which is skipped, so the foot still
        // drops to the floor at y = 0.
        a.StepFoot(false, V(0.15f, 0.5f, 0.05f));
        Host.Run(0.3f);
        Near(V(0.15f, 0f, 0.05f), right.position);
    }

    // An Animator with a ghost hand, its hook, and a skinned mesh boned to the real hand.
    static (Transform ghost, Transform hook, Transform bone, SkinnedMeshRenderer skin) Rig(float x)
    {
        var root = Child("Rig", null, V(x, 0f, 0f));
        root.gameObject.AddComponent<Animator>();
        // The ghost and the real bone share the name hand_R; only the real one is in the skinned
        // mesh's bones.
        var ghost = Child("hand_R", root, V(0.3f, 1f, 0f));
        var bone = Child("hand_R", root, V(0.35f, 1.1f, 0f));
        var skin = Child("Mesh", root, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
        skin.bones = new[] { bone };
        return (ghost, Child("Hook", ghost, V(0f, 0.1f, 0f)), bone, skin);
    }

    [Fact]
    public void C5_TrackerWiresThreeLinesOnceBothBonesExist()
    {
        Host.Reset();
        var (a, b) = (Rig(0f), Rig(2f));
        var line = new GameObject("Line").AddComponent<ConnectionLine>();
        var tr = line.gameObject.AddComponent<SkinnedBoneTracker>();
        (tr.targetLine, tr.ghostHandA, tr.visualHookA, tr.ghostHandB, tr.visualHookB) = (line, a.ghost, a.hook, b.ghost, b.hook);
        // With B's bones empty, the tracker cannot reach B's real hand and stays enabled.
        b.skin.bones = new Transform[0];
        Host.Frame();
        Assert.True(tr.enabled);

        b.skin.bones = new[] { b.bone };
        Host.Frame();
        // Once both bones exist, the tracker wires the lines and disables itself.
        Assert.False(tr.enabled);
        // Afterwards exactly one tracker exists, alongside three ConnectionLine objects.
        Assert.Single(Object.FindObjectsByType<SkinnedBoneTracker>(FindObjectsSortMode.None));
        var lines = Object.FindObjectsByType<ConnectionLine>(FindObjectsSortMode.None);
        Assert.Equal(3, lines.Length);
        a.bone.position += Vector3.up;
        Host.Frame();
        foreach (var l in lines)
        {
            // Each line runs between matching A_ and B_ points at the same local position, each
            // under a hook copy parented to the real bone.
            Assert.Equal((l.start.name.Replace("A_", "B_"), l.start.localPosition), (l.end.name, l.end.localPosition));
            Assert.Equal((a.bone, b.bone), (l.start.parent.parent, l.end.parent.parent));
            // The hook copy keeps the ghost hook's 0.1 offset relative to the real bone and
            // follows the bone after it moves.
            Near(a.bone.TransformPoint(V(0f, 0.1f, 0f)), l.start.parent.position);
            var r = l.GetComponent<LineRenderer>();
            // The LineRenderer's two points track the line's start and end.
            Near(l.start.position, r.GetPosition(0)); Near(l.end.position, r.GetPosition(1));
        }
    }
}
