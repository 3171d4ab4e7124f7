/*
 * Tests subscenes: separate camera setups that either render into a texture shown by a display
 * image, or take over the screen in solo mode. The shared builders create objects the way a scene
 * load does: components are added while their object is inactive, so fields are already set when
 * the object wakes. Other test classes import these builders. The tests cover solo switching of
 * cameras and displays, pointer mapping through nested displays, raycasts forwarded into a
 * subscene's canvas, applying layers, and a frame transition that pauses time.
 */
using System.Collections.Generic;
using System.Linq;
using Pixelplacement;
using StandIn;
using torrirex.common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class SubsceneTests
{
    // Scene building as a scene load does it: fields are set before the object wakes.
    internal static GameObject Go(string name, Transform parent = null, Vector3 pos = default)
    {
        var go = new GameObject(name);
        // SetParent keeps local values and the world position is set afterwards, so pos is in
        // world space whatever the parent is.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = pos;
        return go;
    }

    // A subscene with its camera (looking along +z) and, when w > 0, a render texture w × h.
    internal static Subscene Sub(string name, Vector3 pos, int w = 0, int h = 0, bool ortho = false)
    {
        var go = Go(name, null, pos);
        // Inactive while the camera is attached, so Subscene wakes with its camera already
        // assigned.
        go.SetActive(false);
        var s = go.AddComponent<Subscene>();
        s.camera = Go(name + " Camera", go.transform, pos).AddComponent<Camera>();
        s.camera.orthographic = ortho;
        // Orthographic size is half the view height, so the view is 2 units tall, and 4 × 2 at
        // aspect 2, as the nested test uses.
        s.camera.orthographicSize = 1f;
        if (w > 0) s.renderTexture = new RenderTexture(w, h, 0);
        go.SetActive(true);
        return s;
    }

    internal static Canvas MakeCanvas(Transform parent, Camera cam, Vector3 pos)
    {
        var c = Go("Canvas", parent, pos).AddComponent<Canvas>();
        c.worldCamera = cam;
        return c;
    }

    internal static T Ui<T>(Canvas c, Vector3 pos, Vector2 size) where T : Graphic
    {
        var g = Go(typeof(T).Name, c.transform, pos).AddComponent<T>();
        g.rectTransform.sizeDelta = size;
        return g;
    }

    internal static RawImage Display(Canvas c, Subscene source, Vector3 pos, Vector2 size)
    {
        var img = Ui<RawImage>(c, pos, size);
        // Same inactive pattern, so the display has its source before it wakes.
        img.gameObject.SetActive(false);
        img.gameObject.AddComponent<SubsceneDisplay>().source = source;
        img.gameObject.SetActive(true);
        return img;
    }

    [Fact]
    public void SoloIsExclusiveAndGivesCamerasAndDisplaysBack()
    {
        Host.Reset();
        var main = Go("Main").AddComponent<Camera>();
        var off = Go("Off").AddComponent<Camera>();
        off.enabled = false;
        var inactive = Go("Hidden").AddComponent<Camera>();
        inactive.gameObject.SetActive(false);
        var a = Sub("A", new Vector3(100, 0, 0), 512, 256);
        var b = Sub("B", new Vector3(200, 0, 0), 256, 256);
        var canvas = MakeCanvas(null, null, Vector3.zero);
        var da = Display(canvas, a, new Vector3(400, 400, 0), new Vector2(200, 100));
        var db = Display(canvas, b, new Vector3(800, 400, 0), new Vector2(200, 200));
        bool Shown(RawImage d, Subscene x) => d.enabled && d.texture == x.renderTexture;
        bool ToTexture(Subscene x) => x.camera.targetTexture == x.renderTexture;
        Host.Frame();
        Assert.True(ToTexture(a) && Shown(da, a));

        a.Solo = true;
        Assert.True(a.camera.enabled);
        // Cameras that were already off, or on an inactive object, are disabled too.
        Assert.All(new[] { main, off, inactive, b.camera }, c => Assert.False(c.enabled));
        Assert.True(a.camera.targetTexture == null && !da.enabled && da.texture == null);
        Assert.True(ToTexture(b) && Shown(db, b));

        // Soloing B ends A's solo and gives A back its texture and its display.
        b.Solo = true;
        Host.Frame();
        Assert.False(a.Solo);
        Assert.True(ToTexture(a) && Shown(da, a));
        Assert.True(b.camera.enabled && b.camera.targetTexture == null && !db.enabled);
        Assert.All(new[] { main, off, inactive, a.camera }, c => Assert.False(c.enabled));

        b.Solo = false;
        Assert.All(new[] { main, inactive, a.camera, b.camera }, c => Assert.True(c.enabled));
        // Un-soloing restores each camera's own earlier enabled flag: the one that was off stays
        // off, and the inactive one's camera is enabled again.
        Assert.False(off.enabled);
        Assert.True(ToTexture(b) && Shown(db, b));
    }

    // Mouse -> top image (overlay) -> S's texture; S's view -> nested image -> N's texture.
    [Fact]
    public void NestedPointerMapsThroughDisplaysAndParentSubscenes()
    {
        Host.Reset();
        var s = Sub("S", new Vector3(0, -100, 0), 512, 256, ortho: true);
        var n = Sub("N", new Vector3(0, -200, 0), 256, 256);
        n.camera.rect = new Rect(0.25f, 0.25f, 0.5f, 0.5f); // N's viewport: the middle of its texture
        var probe = Go("Probe", n.transform).AddComponent<TestMousePositions>();
        // The top display is 400 × 200, centred on screen (960, 540), on an overlay canvas.
        Display(MakeCanvas(null, null, Vector3.zero), s, new Vector3(960, 540, 0), new Vector2(400, 200));
        // S's orthographic view is 4 × 2 units at aspect 2: the nested image fills it.
        Display(MakeCanvas(s.transform, s.camera, new Vector3(0, -100, 10)), n, new Vector3(0, -100, 10), new Vector2(4, 2));

        Host.MousePosition = new Vector3(960, 540, 0);
        Host.Frame();
        // Screen centre hits the display's centre: half of 512 × 256 is (256, 128).
        Assert.Equal(new Vector2(256, 128), s.GetPointerPixels());
        Assert.Equal(new Vector2(0.5f, 0.5f), n.GetPointerNormalized());
        // N's viewport is the middle half of its texture, so its centre is (128, 128) in texture
        // pixels.
        Assert.Equal(new List<Vector2> { new Vector2(128, 128) }, probe.mousePositions);

        // Three quarters across and up the top image is three quarters across both textures.
        Host.MousePosition = new Vector3(1060, 590, 0);
        Host.Frame();
        // (1060, 590) is 100 px right of centre on a 400-wide image and 50 px up on a 200-tall
        // one, so 0.75 and 0.75: (384, 192) on 512 × 256 and (192, 192) on 256 × 256.
        Assert.Equal(new Vector2(384, 192), s.GetPointerPixels());
        Assert.Equal(new List<Vector2> { new Vector2(192, 192) }, probe.mousePositions);
    }

    [Fact]
    public void TopLevelRaycastReturnsTheNestedButton()
    {
        Host.Reset();
        var system = Go("EventSystem").AddComponent<EventSystem>();
        var top = MakeCanvas(null, null, Vector3.zero);
        var topRaycaster = top.gameObject.AddComponent<SubsceneRaycaster>();
        // A full-screen background comes first, so it is the canvas' first graphic and is still
        // hit behind the display.
        var back = Ui<Image>(top, new Vector3(960, 540, 0), new Vector2(1920, 1080));
        var s = Sub("S", new Vector3(0, -100, 0), 512, 256, ortho: true);
        Display(top, s, new Vector3(960, 540, 0), new Vector2(400, 200));
        var inner = MakeCanvas(s.transform, s.camera, new Vector3(0, -100, 10));
        var innerRaycaster = inner.gameObject.AddComponent<SubsceneRaycaster>();
        innerRaycaster.subscene = s;
        // The button covers the right half of S's view.
        var button = Ui<Image>(inner, new Vector3(1, -100, 10), new Vector2(2, 2));
        Host.Frame();

        // (1060, 540) is three quarters across the display, in the right half of S's view, where
        // the button is.
        var data = new PointerEventData(system) { position = new Vector2(1060, 540) };
        var hits = new List<RaycastResult>();
        system.RaycastAll(data, hits);
        Assert.Equal(new[] { button.gameObject, back.gameObject }, hits.Select(h => h.gameObject)); // the display's own hit is replaced
        Assert.Same(topRaycaster, hits[0].module);
        Assert.Equal(2, hits[0].sortingLayer); // the display is the canvas' second graphic

        var direct = new List<RaycastResult>();
        // Given the raw screen position, the inner raycaster hits nothing; the button above was
        // reached through the top raycaster's mapping.
        innerRaycaster.Raycast(data, direct);
        Assert.Empty(direct);
    }

    [Fact]
    public void ApplyLayerSetsLayersAndMasks()
    {
        Host.Reset();
        var s = Sub("S", Vector3.zero);
        var cameraData = s.camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        var light = Go("Light", Go("Props", s.transform).transform).AddComponent<Light>();
        // Layer 8 as a mask is 1 << 8 = 256.
        s.layer = 8;
        s.ApplyLayer();
        // Includes the nested light's object and the camera's own object, counting inactive ones
        // too.
        Assert.All(s.GetComponentsInChildren<Transform>(true), t => Assert.Equal(8, t.gameObject.layer));
        Assert.Equal(new[] { 256, 256, 256 }, new[] { light.cullingMask, s.camera.cullingMask, cameraData.volumeLayerMask.value });
    }

    [Fact]
    public void TransitionStopsTimeThenSolosTheTargetAfterRealSeconds()
    {
        Host.Reset();
        var frames = Go("Frames").transform;
        var first = Go("First", frames).AddComponent<DisplayObject>();
        var second = Go("Second", frames).AddComponent<DisplayObject>();
        second.gameObject.SetActive(false);
        var change = Go("Change").AddComponent<ChangeFrame>();
        change.transitionDelay = 0.5f;

        change.TransitionTo(second);
        // Time.time stays 0 while timeScale is 0, so the delay counts real seconds: still waiting
        // at 0.4 s and done by 0.55 s.
        Host.Run(0.4f);
        Assert.True(Time.timeScale == 0f && Time.time == 0f && !second.gameObject.activeSelf);
        Host.Run(0.15f);
        Assert.True(Time.timeScale == 1f && second.gameObject.activeSelf && !first.gameObject.activeSelf);

        // When not playing, TransitionTo switches frames at once, without the delay or the time
        // stop.
        Host.Playing = false;
        change.TransitionTo(first);
        Assert.True(Time.timeScale == 1f && first.gameObject.activeSelf && !second.gameObject.activeSelf);
    }
}
