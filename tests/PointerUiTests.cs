/*
 * Tests pointer-driven components: a collectible picked up by hovering, a bone drag, CT-scan push
 * buttons, a drag-to-rotate control, and screen-to-rectangle conversions. Scenes are built with
 * SubsceneTests' helpers. Press and Release each wrap a mouse-button change in a frame, so every
 * state change is seen by exactly one update. Private serialized fields are set by reflection. UI
 * tests share an overlay canvas where screen and canvas coordinates coincide, so button positions
 * can be given in pixels.
 */
using System.Linq;
using System.Reflection;
using StandIn;
using torrirex.common;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SubsceneTests;

public class PointerUiTests
{
    /// <summary>
    /// Looks up a non-public instance field by exact name; a wrong name makes GetField return null,
    /// and SetValue then throws.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static void Press(Vector3 at) { Host.MousePosition = at; Host.Mouse(0, true); Host.Frame(); }
    static void Release() { Host.Mouse(0, false); Host.Frame(); }

    // An overlay canvas (screen point = world point) with a raycaster, and the event system.
    static Canvas PointerScene()
    {
        Host.Reset();
        Go("EventSystem").AddComponent<EventSystem>();
        var canvas = MakeCanvas(null, null, Vector3.zero);
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    [Fact]
    public void PointerWithinRadiusCollectsOnce()
    {
        Host.Reset();
        // The camera sits at z = -10 looking along +z, so the item at the origin lands at screen
        // centre.
        var s = Sub("S", new Vector3(0, 0, -10));
        var count = ScriptableObject.CreateInstance<IntVariable>();
        AudioClip touchSound = AudioClip.Create("t", 100, 1, 100, false), collectSound = AudioClip.Create("c", 100, 1, 100, false);
        var point = Go("Point", s.transform, new Vector3(0, 3, 0)).transform;
        int touched = 0, collected = 0;
        Collectible Item(Vector3 at)
        {
            var go = Go("Item", s.transform, at);
            go.AddComponent<MeshRenderer>();
            go.AddComponent<AudioSource>();
            var c = go.AddComponent<Collectible>();
            c.collectionPoint = point;
            // The pointer about 18 px from the near item is inside this radius, while the far item
            // is never reached.
            c.collectionRadius = 20f;
            c.count = new IntReference(count);
            c.touchSound = touchSound;
            c.collectionSound = collectSound;
            (c.onTouch = new UnityEvent()).AddListener(() => touched++);
            (c.onCollect = new UnityEvent()).AddListener(() => collected++);
            return c;
        }
        var near = Item(Vector3.zero);
        var far = Item(new Vector3(2, 0, 0));
        var audio = near.GetComponent<AudioSource>();

        Host.MousePosition = new Vector3(975, 530, 0); // ~18 px from the near item's (960, 540)
        Host.Frame();
        Assert.True(touched == 1 && audio.resource == touchSound && audio.isPlaying);
        // A little past collectionDuration, so the move to the collection point has finished.
        Host.Run(near.collectionDuration + 0.1f);
        Assert.True(collected == 1 && audio.resource == collectSound && count.Value == 1);
        Assert.False(near.GetComponent<Renderer>().enabled);
        Assert.Equal(point.position, near.transform.position);

        // Hovering the collection point, where the collected item now sits, must not touch or
        // count it again.
        Host.MousePosition = s.camera.WorldToScreenPoint(point.position);
        Host.Run(1f);
        Assert.True(touched == 1 && count.Value == 1);
        Assert.True(far.GetComponent<Renderer>().enabled && far.transform.position == new Vector3(2, 0, 0));
    }

    [Fact]
    public void ClickPicksTheNearestBoneAndPullsItHorizontally()
    {
        Host.Reset();
        var s = Sub("S", new Vector3(0, 10, 0));
        s.camera.transform.rotation = Quaternion.Euler(90, 0, 0); // looking down: screen x is world x
        var boneParent = Go("Bones").transform;
        Rigidbody Bone(Vector3 at) => Go("Bone", boneParent, at).AddComponent<Rigidbody>();
        // nearBone sits one unit above deepBone, nearer the downward-looking camera, so both lie
        // under the same screen point.
        var nearBone = Bone(new Vector3(0, 1, 0));
        var deepBone = Bone(Vector3.zero);
        var sideBone = Bone(new Vector3(3, 0, 0));
        var go = Go("Drag");
        go.SetActive(false);
        // Added while inactive so its fields are set before it wakes, as in a scene load.
        var drag = go.AddComponent<JiazhouDrag>();
        (drag.boneParent, drag.microscene, drag.selectionRadius) = (boneParent, s, 30f);
        go.SetActive(true);
        // Horizontal speed only, so falling under gravity does not count as a pull.
        float Across(Rigidbody b) => new Vector2(b.linearVelocity.x, b.linearVelocity.z).magnitude;

        // This press is far from every bone, so nothing is selected and no bone gains horizontal
        // speed.
        Press(new Vector3(300, 200, 0));
        Host.MousePosition = new Vector3(960, 540, 0);
        Host.Run(0.2f);
        Release();
        Assert.All(new[] { nearBone, deepBone, sideBone }, b => Assert.Equal(0f, Across(b)));

        // Two bones under the pointer: the nearer is picked and pulled across only (it falls as the others).
        Press(new Vector3(970, 545, 0));
        // The target is at the bone's own height, so the pull is purely along x.
        Host.MousePosition = s.camera.WorldToScreenPoint(new Vector3(2, nearBone.position.y, 0));
        Host.Run(0.1f);
        Assert.InRange(nearBone.position.x, 0.2f, 1.9f);
        // Both bones fell the same distance and kept their one-unit gap, so the pull added no
        // vertical motion.
        Assert.Equal(deepBone.position.y, nearBone.position.y - 1f, 4);
        Assert.True(Across(deepBone) == 0f && Across(sideBone) == 0f);

        Host.DrawGizmos();
        Assert.Equal(3, Gizmos.calls.Count(c => c.StartsWith("WireSphere")));
        Assert.Equal(32, Gizmos.calls.Count(c => c.StartsWith("Line")));

        // Released, the bone keeps its speed but gets no more pull.
        Release();
        float across = Across(nearBone);
        Host.Run(0.2f);
        // The speed is unchanged 0.2 s later, so nothing acts horizontally once the button is
        // released.
        Assert.Equal(across, Across(nearBone), 4);
    }

    [Fact]
    public void HoldingCtScanButtonsMovesTheScannerToItsLimitAndTurnsTheSculpture()
    {
        var canvas = PointerScene();
        var controller = Go("Controller").AddComponent<CTScanController>();
        controller.scanner = Go("Scanner").transform;
        controller.sculpture = Go("Sculpture").transform;
        // Starting from the origin, 0.5 s of Up reaches about half of this limit, so the scanner
        // travels about 1 unit/s and reaches the limit before 1.5 s.
        controller.scannerMaxPosition = new Vector3(0, 1, 0);
        // 90°/s: one second of Left brings the sculpture to 270°, which is -90°.
        controller.rotateSpeed = 90f;
        void Button(Vector3 at, CTScanController.PushDirection d)
        {
            var b = Ui<Image>(canvas, at, new Vector2(100, 100)).gameObject.AddComponent<CTScanButton>();
            b.controller = controller;
            b.direction = d;
        }
        Button(new Vector3(100, 100, 0), CTScanController.PushDirection.Up);
        Button(new Vector3(300, 100, 0), CTScanController.PushDirection.Left);
        Button(new Vector3(100, 300, 0), CTScanController.PushDirection.Down);
        Button(new Vector3(300, 300, 0), CTScanController.PushDirection.Right);

        // (110, 90) is inside the Up button, which is centred at (100, 100) and 100 px square.
        Press(new Vector3(110, 90, 0));
        Host.Run(0.5f);
        Assert.InRange(controller.scanner.localPosition.y, 0.45f, 0.55f);
        Host.Run(1f);
        // The extra second stops exactly at the limit instead of overshooting.
        Assert.Equal(new Vector3(0, 1, 0), controller.scanner.localPosition);
        Release();

        Press(new Vector3(300, 100, 0));
        Host.Run(1f);
        Assert.InRange(controller.sculpture.eulerAngles.y, 268f, 272f);
        Release();

        // Down for 0.5 s moves the scanner from the limit of 1 back to about 0.5.
        Press(new Vector3(100, 300, 0));
        Host.Run(0.5f);
        Assert.InRange(controller.scanner.localPosition.y, 0.45f, 0.55f);
        Release();
        Press(new Vector3(300, 300, 0));
        Host.Run(0.5f);
        // Right for 0.5 s adds 45° to 270°, giving 315°.
        Assert.InRange(controller.sculpture.eulerAngles.y, 313f, 317f);
    }

    [Fact]
    public void DraggingTurnsTheCharacterBySpeedTimesDx()
    {
        var canvas = PointerScene();
        var character = Go("Character").transform;
        var rotator = Ui<Image>(canvas, new Vector3(500, 500, 0), new Vector2(200, 200)).gameObject.AddComponent<CharacterRotator>();
        Set(rotator, "_character", character);
        // Rotation here is degrees per pixel of drag, not per second.
        Set(rotator, "_rotationSpeed", 0.05f);

        Press(new Vector3(500, 500, 0));
        for (int i = 1; i <= 30; i++)
        {
            Host.MousePosition = new Vector3(500 + 10 * i, 500, 0);
            Host.Frame();
        }
        // 0.05 × 300 px = 15°, leftward for a rightward drag.
        Assert.Equal(345f, character.eulerAngles.y, 2);
        // The same 300 px at a tenth of the frame rate turns as far.
        for (int i = 1; i <= 3; i++)
        {
            Host.MousePosition = new Vector3(800 + 100 * i, 500, 0);
            Host.Frame(1f / 6f);
        }
        // 345 − 15 = 330: the same 300 px give the same turn, whatever the frame time.
        Assert.Equal(330f, character.eulerAngles.y, 2);
        Release();
        // After release, moving the pointer no longer turns the character.
        Host.MousePosition = new Vector3(100, 500, 0);
        Host.Run(0.2f);
        Assert.Equal(330f, character.eulerAngles.y, 2);
    }

    [Fact]
    public void ScreenPointToLocalAndNormalizedPoint()
    {
        Host.Reset();
        // Orthographic camera at z = -10; the rectangle is 4 × 2 at the origin with its pivot at
        // its bottom-left corner.
        var cam = Go("Camera", null, new Vector3(0, 0, -10)).AddComponent<Camera>();
        cam.orthographic = true;
        var rect = Go("Rect").AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(4, 2);
        rect.pivot = Vector2.zero;
        // Because the rectangle is unrotated with its pivot at the origin, this world point is
        // also (3, 1.5) in its local space.
        var screen = (Vector2)cam.WorldToScreenPoint(new Vector3(3, 1.5f, 0));

        // The class is internal and has no caller in src/: reached by reflection.
        var ext = typeof(Subscene).Assembly.GetType("torrirex.common.RectTransformExtensions");
        // args[3] is the out parameter; Invoke writes the result back into the array, which Call
        // then reads.
        var args = new object[] { rect, screen, cam, null };
        Vector2 Call(string m) { Assert.True((bool)ext.GetMethod(m).Invoke(null, args)); return (Vector2)args[3]; }
        Assert.True(new Vector2(3, 1.5f) == Call("ScreenPointToLocalPointInRectangle"));
        // 3 / 4 = 0.75 across and 1.5 / 2 = 0.75 up.
        Assert.True(new Vector2(0.75f, 0.75f) == Call("ScreenPointToNormalizedPoint"));
    }
}
