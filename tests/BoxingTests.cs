using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

public class BoxingTests
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    static void Set(object o, string f, object v) => o.GetType().GetField(f, Fields).SetValue(o, v);
    static Transform T(BoxerController c, string f) => (Transform)typeof(BoxerController).GetField(f, Fields).GetValue(c);
    static void Near(Vector3 want, Vector3 got, float tol = 1e-3f) => Assert.True(Vector3.Distance(want, got) < tol, $"{want} != {got} by {Vector3.Distance(want, got)}");

    // A boxer at z facing dir along Z: feet 0.2 apart on the floor, hips 0.5 up, head 0.8, a body box.
    static BoxerController Boxer(string name, float z, float dir)
    {
        var root = new GameObject(name);
        root.transform.position = new Vector3(0f, 0f, z);
        var c = root.AddComponent<BoxerController>();
        void P(string f, float x, float y, float fwd, float yaw = 0f)
        {
            var t = new GameObject(f).transform;
            t.SetParent(root.transform, false);
            t.localPosition = new Vector3(x, y, fwd * dir);
            t.localRotation = Quaternion.Euler(0f, yaw, 0f);
            Set(c, f, t);
        }
        foreach (var (s, x) in new[] { ("left", -1f), ("right", 1f) })
        {
            P(s + "HandTarget", 0.15f * x, 0.6f, 0.1f); P(s + "HandRest", 0.15f * x, 0.6f, 0.1f);
            P(s + "HandPunch", 0.05f * x, 0.65f, 0.45f, 40f * x); P(s + "FootTarget", 0.1f * x, 0f, 0f);
        }
        P("hipLeftPunch", 0.05f, 0.5f, 0.1f, -25f); P("hipRightPunch", -0.05f, 0.5f, 0.1f, 25f);
        P("hipRest", 0f, 0.5f, 0f); P("hipTarget", 0f, 0.5f, 0f); P("actualHipsRoot", 0f, 0.5f, 0f);
        P("head", 0f, 0.8f, 0f); P("lookAtTarget", 0f, 0.8f, 1f);
        var body = new GameObject("Body").AddComponent<BoxCollider>();
        body.transform.SetParent(root.transform, false);
        body.center = new Vector3(0f, 0.5f, 0f); body.size = new Vector3(0.4f, 0.9f, 0.3f);
        return c;
    }

    static (BoxerController a, BoxerController b) Scene(float gap)
    {
        Host.Reset();
        var floor = new GameObject("Floor") { tag = "Floor" }.AddComponent<BoxCollider>();
        floor.center = new Vector3(0f, -0.5f, 0f); floor.size = new Vector3(20f, 1f, 20f);
        return (Boxer("A", 0f, 1f), Boxer("B", gap, -1f));
    }

    static BoxerBrain Brain(BoxerController c, BoxerController opponent, bool ai)
    {
        var brain = c.gameObject.AddComponent<BoxerBrain>();
        brain.opponent = opponent; brain.enableAI = ai; brain.aggressionPunchChance = 1f;
        return brain;
    }

    static Vector3[] Targets(BoxerController c) =>
        new[] { "leftHandTarget", "rightHandTarget", "leftFootTarget", "rightFootTarget", "lookAtTarget" }.Select(f => T(c, f).position).ToArray();

    [Fact]
    public void C1_AIPunchesNearStepsTowardFarAndIdlesWhenOff()
    {
        var (a, b) = Scene(0.7f); // A's root to B's hips: 0.86 < punchRange
        Brain(a, b, true);
        var rest = Targets(a);
        Vector3[] now = rest;
        for (int i = 0; i < 120 && now.Take(2).SequenceEqual(rest.Take(2)); i++) { Host.Frame(); now = Targets(a); }
        Assert.True(Enumerable.Range(0, 2).Max(i => Vector3.Distance(now[i], rest[i])) > 0.01f);
        Near(b.Head.position, T(a, "lookAtTarget").position);
        Host.Run(0.3f);
        Near(rest[0], T(a, "leftHandTarget").position); Near(rest[1], T(a, "rightHandTarget").position);

        (a, b) = Scene(3f);
        Brain(a, b, true);
        rest = Targets(a);
        Host.Run(2f);
        now = Targets(a);
        Assert.True(Mathf.Max(now[2].z - rest[2].z, now[3].z - rest[3].z) > 0.1f);
        Assert.Equal(rest.Take(2), now.Take(2));

        (a, b) = Scene(0.7f);
        Brain(a, b, false);
        rest = Targets(a);
        Host.Run(2f);
        Assert.Equal(rest, Targets(a));
    }

    [Fact]
    public void C2_ClicksOnTheFloorStepAndKeyAPunchesAtTheHead()
    {
        var (a, b) = Scene(1.5f);
        Brain(a, b, false);
        var cam = new GameObject("Cam") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 6f, 0.5f);
        cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        var crate = new GameObject("Crate").AddComponent<BoxCollider>(); // untagged
        crate.transform.position = new Vector3(-1f, 0.25f, 0.5f); crate.size = Vector3.one * 0.5f;
        Host.Frame();
        var right = T(a, "rightFootTarget").position;
        void Click(int button, Vector3 p)
        {
            Host.MousePosition = cam.WorldToScreenPoint(p);
            Host.Mouse(button, true); Host.Frame(); Host.Mouse(button, false); Host.Run(0.35f);
        }
        Click(0, new Vector3(0.8f, 0f, 0.5f));
        Near(new Vector3(0.8f, 0f, 0.5f), T(a, "leftFootTarget").position);
        Click(1, new Vector3(-1f, 0.5f, 0.5f));
        Near(right, T(a, "rightFootTarget").position);

        Host.Key(KeyCode.A, true); Host.Frame(); Host.Key(KeyCode.A, false);
        float closest = float.MaxValue;
        for (int i = 0; i < 12; i++) { closest = Mathf.Min(closest, Vector3.Distance(T(a, "leftHandTarget").position, b.Head.position)); Host.Frame(); }
        Assert.True(closest < 1e-3f, closest.ToString());
    }

    [Fact]
    public void C3_PunchGoesToThePoseAndBackWhileTheArmIsKinematic()
    {
        var (a, _) = Scene(3f);
        var ragdoll = a.gameObject.AddComponent<BoxerRagdoll>();
        var arm = new GameObject("ArmL").AddComponent<Rigidbody>();
        arm.useGravity = false;
        ragdoll.leftArmBodies = new[] { arm };
        Host.Frame();
        Transform hand = T(a, "leftHandTarget"), pose = T(a, "leftHandPunch"), hips = a.Hips;
        Vector3 rest = hand.position, hipRest = hips.position;

        a.PunchLeft();
        Assert.True(arm.isKinematic);
        Host.Run(0.1f);
        Near(pose.position, hand.position);
        Assert.True(Quaternion.Angle(pose.rotation, hand.rotation) < 0.1f);
        Near(T(a, "hipLeftPunch").position, hips.position);
        Host.Run(0.05f);

        // A new punch of the same hand cuts the old one and keeps the arm kinematic.
        var point = new Vector3(0.3f, 0.9f, 0.6f);
        a.PunchLeft(point);
        Assert.True(arm.isKinematic);
        Host.Run(0.1f);
        Near(point, hand.position);
        Assert.True(arm.isKinematic);
        Host.Run(0.2f);
        Near(rest, hand.position); Near(hipRest, hips.position);
        Assert.False(arm.isKinematic);
    }

    [Fact]
    public void C4_StepSnapsToTheFloorArcsAndKeepsTheHipsOverTheFeet()
    {
        var (a, _) = Scene(3f);
        Host.Frame();
        Transform left = T(a, "leftFootTarget"), right = T(a, "rightFootTarget");
        var end = new Vector3(-0.3f, 0f, 0.4f);
        var mid = (left.position + end) / 2f;
        a.StepFoot(true, end + Vector3.up * 0.5f);
        Host.Run(0.15f);
        Near(mid + Vector3.up * 0.3f, left.position, 0.01f);
        Host.Run(0.15f);
        Near(end, left.position);
        Host.Frame(); // the root is placed in Update, which ran before this frame's tweens

        var centre = (left.position + right.position) / 2f;
        Near(centre + Vector3.up * 0.5f, T(a, "actualHipsRoot").position);
        var hipRest = T(a, "hipRest");
        Near(centre + Vector3.up * 0.5f, hipRest.position);
        Assert.Equal(0f, Vector3.Dot(hipRest.forward, right.position - left.position), 4);
        Assert.Equal(0f, hipRest.forward.y, 4);

        // With no floor tag any collider is floor, but the boxer's own body is skipped.
        Set(a, "floorTag", "");
        a.StepFoot(false, new Vector3(0.15f, 0.5f, 0.05f));
        Host.Run(0.3f);
        Near(new Vector3(0.15f, 0f, 0.05f), right.position);
    }

    // A ghost rig: an Animator with a ghost hand (and its visual hook) and a skinned mesh whose
    // bones hold the rendered hand of the same name.
    static (Transform ghost, Transform hook, Transform bone, SkinnedMeshRenderer skin) Rig(string name, float x)
    {
        var root = new GameObject(name).AddComponent<Animator>().transform;
        Transform Child(string n, Transform parent, Vector3 local)
        {
            var t = new GameObject(n).transform;
            t.SetParent(parent, false); t.localPosition = local;
            return t;
        }
        root.position = new Vector3(x, 0f, 0f);
        var ghost = Child("hand_R", root, new Vector3(0.3f, 1f, 0f));
        var bone = Child("hand_R", Child("Skeleton", root, Vector3.zero), new Vector3(0.35f, 1.1f, 0f));
        var skin = Child("Mesh", root, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
        skin.bones = new[] { bone.parent };
        return (ghost, Child("Hook", ghost, new Vector3(0f, 0.1f, 0f)), bone, skin);
    }

    [Fact]
    public void C5_TrackerWiresThreeLinesBetweenTheHandsOnceBothBonesExist()
    {
        Host.Reset();
        var a = Rig("BoxerA", 0f);
        var b = Rig("BoxerB", 2f);
        var line = new GameObject("Line").AddComponent<ConnectionLine>();
        var tracker = line.gameObject.AddComponent<SkinnedBoneTracker>();
        tracker.targetLine = line;
        (tracker.ghostHandA, tracker.visualHookA, tracker.ghostHandB, tracker.visualHookB) = (a.ghost, a.hook, b.ghost, b.hook);
        a.skin.bones = new[] { a.bone.parent, a.bone };
        Host.Frame();
        Assert.True(tracker.enabled);

        b.skin.bones = new[] { b.bone.parent, b.bone };
        Host.Frame();
        Assert.False(tracker.enabled);
        Assert.Single(Object.FindObjectsByType<SkinnedBoneTracker>(FindObjectsSortMode.None));
        var lines = Object.FindObjectsByType<ConnectionLine>(FindObjectsSortMode.None);
        Assert.Equal(3, lines.Length);
        a.bone.position += Vector3.up;
        Host.Frame();
        foreach (var l in lines)
        {
            Assert.Equal(l.start.name.Replace("A_", "B_"), l.end.name);
            Assert.Equal(l.start.localPosition, l.end.localPosition);
            Assert.Equal(a.bone, l.start.parent.parent);
            Assert.Equal(b.bone, l.end.parent.parent);
            Near(a.bone.TransformPoint(new Vector3(0f, 0.1f, 0f)), l.start.parent.position);
            var r = l.GetComponent<LineRenderer>();
            Near(l.start.position, r.GetPosition(0)); Near(l.end.position, r.GetPosition(1));
        }
    }
}
