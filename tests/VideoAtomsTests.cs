/*
 * Tests that build scene components through Host and check video playback, UI motion, scaling and
 * text against what each component should produce over simulated time. Every test starts with
 * Host.Reset so logs, time and settings from an earlier test do not leak in. Objects are made
 * through Make, so their fields are set before they wake. Host.Run advances by a total time in the
 * given steps, Host.Frame advances one frame, and assertions then read the resulting positions,
 * scales, text, logs or player state.
 */
using System.Globalization;
using System.IO;
using StandIn;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

public class VideoAtomsTests
{
    // A scene object whose fields are set before it wakes, as a loaded scene's are.
    static T Make<T>(System.Action<T> set = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // With the object inactive, AddComponent does not run Awake or OnEnable; they run at
        // SetActive(true), after the callback has filled the fields.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // A 10 s clip of 300 frames.
    static VideoPlayer Player() => Make<VideoPlayer>(v =>
    {
        v.playOnAwake = false;
        // 300 frames over 10 s is 30 frames per second, which the frame numbers in H2 and H3
        // depend on.
        v.clip = new VideoClip { frameCount = 300 };
    });

    static IntVariable Atom() => ScriptableObject.CreateInstance<IntVariable>();

    [Fact]
    public void H1_VideoManagerPreparesDetachedAndHiddenThenPlaysOnce()
    {
        Host.Reset();
        // The file contents do not matter; the files only need to exist under
        // DataPath/StreamingAssets, where the expected url shows the name is resolved.
        var dir = Directory.CreateTempSubdirectory().FullName;
        Host.DataPath = dir;
        Directory.CreateDirectory(Path.Combine(dir, "StreamingAssets"));
        foreach (var f in new[] { "a.mp4", "b.mp4" }) File.WriteAllBytes(Path.Combine(dir, "StreamingAssets", f), new byte[8]);
        var parent = new GameObject("Screen").transform;
        VideoManager Build(string file) => Make<VideoManager>(m =>
        {
            m.transform.parent = parent;
            m.gameObject.AddComponent<MeshRenderer>();
            m.videoName = file;
        });

        var vm = Build("a.mp4");
        var vp = vm.GetComponent<VideoPlayer>();
        var r = vm.GetComponent<Renderer>();
        (Transform, bool, string) seen = default;
        // Captures the parent, the renderer state and the url at the moment preparation finishes.
        vp.prepareCompleted += p => seen = (vm.transform.parent, r.enabled, p.url);
        // Prepared by a caller before its Start; the parent goes inactive meanwhile.
        vm.Prepare(() => { });
        parent.gameObject.SetActive(false);
        Host.Run(0.1f);
        // While preparing, the manager is detached from its parent and hidden, even though its
        // parent has just gone inactive.
        Assert.Equal((null, false, Path.Combine(dir, "StreamingAssets", "a.mp4")), seen);
        Assert.True(vm.transform.parent == null && !r.enabled);
        parent.gameObject.SetActive(true);
        // After the parent is active again, one frame is enough to reattach, show and start
        // playing.
        Host.Frame();
        Assert.Same(parent, vm.transform.parent);
        Assert.True(r.enabled && vp.isPlaying);

        // A lost prepare is warned and redone, and the video does not play again.
        vp.url = Path.Combine(dir, "StreamingAssets", "b.mp4");
        // Changing the url drops the prepared state, so the manager must prepare again; this logs
        // exactly one warning.
        Host.Run(0.1f);
        Assert.Single(Host.Logs, "Warning: VideoManager had to do an unexpected Prepare()");
        Assert.True(vp.isPrepared);
        Assert.False(vp.isPlaying);

        // A file that does not exist logs an error ending in its name and leaves the manager
        // unprepared, detached and hidden.
        var lost = Build("none.mp4");
        Host.Run(0.5f);
        Assert.Contains(Host.Logs, l => l.StartsWith("Error: ") && l.EndsWith("none.mp4"));
        Assert.False(lost.GetComponent<VideoPlayer>().isPrepared);
        Assert.Null(lost.transform.parent);
        Assert.False(lost.GetComponent<Renderer>().enabled);

        // One at the scene root shows and plays once prepared.
        var atRoot = Make<VideoManager>(m => { m.gameObject.AddComponent<MeshRenderer>(); m.videoName = "a.mp4"; });
        // With no parent, there is nothing to reattach, so preparing is enough for it to show and
        // play.
        Host.Run(0.1f);
        Assert.True(atRoot.GetComponent<Renderer>().enabled && atRoot.GetComponent<VideoPlayer>().isPlaying);
        // Removes the temporary folder, including the video files.
        Directory.Delete(dir, true);
    }

    [Fact]
    public void H2_SetVideoFrameFollowsPauseFrameAndGameTime()
    {
        Host.Reset();
        var vp = Player();
        var set = Make<SetVideoFrame>(s => s.video = vp);
        int seeks = 0;
        vp.seekCompleted += _ => seeks++;
        // After four 0.25 s steps, playback has reached 0.5 s.
        Host.Run(1f, 0.25f);
        Assert.True(vp.isPlaying);
        Assert.Equal(0.5, vp.time, 3);

        set.pause = true;
        Host.Run(1f, 0.25f);
        Assert.False(vp.isPlaying);
        // The clip advances one more step, from 0.5 to 0.75 s, before the pause takes hold.
        Assert.Equal(0.75, vp.time, 3);

        set.frame = 45;
        Host.Run(0.5f, 0.25f);
        Assert.Equal(45, vp.frame);
        // Two steps at the same requested frame give a single seek, so the frame is not sought on
        // every update.
        Assert.Equal(1, seeks);

        // Game time is 2.5 s now; 12.5 s wraps over the 10 s clip to frame 75.
        set.auto = true;
        Host.Run(10f, 0.25f);
        Assert.Equal(75, vp.frame);
        // In auto mode the frame comes from game time, while the player stays paused.
        Assert.False(vp.isPlaying);
    }

    [Fact]
    public void H3_DisplayFrameShowsTimeAndFrame()
    {
        Host.Reset();
        // The invariant culture makes the decimal separator a dot, so the expected text is fixed.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var vp = Player();
        vp.Play();
        var text = new GameObject("Text").AddComponent<UnityEngine.UI.Text>();
        Make<DisplayFrame>(d => { d.video = vp; d.animation = d.gameObject.AddComponent<Animation>(); d.stateName = "Take"; d.text = text; });
        Host.Run(1f, 0.2f);
        // 0.8 s at 30 frames per second is frame 24; time and frame sit on separate lines.
        Assert.Equal("0.8\n24", text.text);
    }

    [Fact]
    public void H4_LinkToVideoShowsObjUnlessApiOnly()
    {
        Host.Reset();
        var vp = Player();
        var obj = new GameObject("Screen");
        Make<LinkToVideo>(l => { l.video = vp; l.obj = obj; });
        vp.renderMode = VideoRenderMode.APIOnly;
        Host.Frame();
        // The object is hidden when the player renders only through the API, and shown again one
        // frame after another render mode is set.
        Assert.False(obj.activeSelf);
        vp.renderMode = VideoRenderMode.RenderTexture;
        Host.Frame();
        Assert.True(obj.activeSelf);
    }

    [Fact]
    public void H5_TestVideoPlaysOnEnableInEditModeToo()
    {
        Host.Reset();
        Host.Playing = false;
        var vp = Player();
        var t = Make<TestVideo>(v => { v.video = vp; v.enabled = false; });
        // Host.Playing is false here, and the player stays still while the component is disabled.
        Host.Frame();
        Assert.False(vp.isPlaying);
        t.enabled = true;
        Host.Run(0.5f, 0.25f);
        Assert.True(vp.isPlaying);
        // Enabling the component starts playback; over two 0.25 s steps, the clip reaches 0.25 s.
        Assert.Equal(0.25, vp.time, 3);
    }

    [Fact]
    public void H6_CoinUISlidesInOnAChangeAndOutAfterTheLast()
    {
        Host.Reset();
        var coins = Atom();
        var hide = new Vector3(0f, -100f, 0f);
        var ui = Make<CoinUI>(c => { c.coinCount = coins; c.hidePos = hide; c.transform.localPosition = new Vector3(5f, 0f, 0f); });
        // On waking, the UI jumps straight to hidePos, but it keeps its starting position as the
        // place to slide in to.
        Assert.Equal(hide, ui.transform.localPosition);

        coins.Value = 1;
        Host.Run(4f);
        Assert.Equal(new Vector3(5f, 0f, 0f), ui.transform.localPosition);
        coins.Value = 0;
        Host.Run(4.5f);
        Assert.Equal(new Vector3(5f, 0f, 0f), ui.transform.localPosition);
        Host.Run(1.1f);
        // After the last change, the UI stays shown for at least 4.5 s and is hidden by 5.6 s.
        Assert.Equal(hide, ui.transform.localPosition);

        // Turned off and on while hidden, it still slides in to its own spot.
        ui.gameObject.SetActive(false);
        ui.gameObject.SetActive(true);
        coins.Value = 2;
        Host.Run(1f);
        // The slide-in target is still the first position, not hidePos, after the object is turned
        // off and on.
        Assert.Equal(new Vector3(5f, 0f, 0f), ui.transform.localPosition);
    }

    [Fact]
    public void H7_BumpOnChangePeaksAtBumpScaleAndReturns()
    {
        Host.Reset();
        var atom = Atom();
        var bump = Make<BumpOnChange>(b => { b.atom = atom; b.transform.localScale = Vector3.one * 2f; });
        atom.Value = 3;
        float peak = 0f, peakAt = 0f;
        for (int i = 0; i < 60; i++)
        {
            Host.Frame(0.01f);
            if (bump.transform.localScale.x > peak) (peak, peakAt) = (bump.transform.localScale.x, Time.time);
        }
        // 2 × 1.2 gives the 2.4 peak, reached 0.1 s after the change; by 0.6 s the scale is back
        // to 2.
        Assert.Equal(2.4f, peak, 2);
        Assert.Equal(0.1f, peakAt, 2);
        Assert.Equal(Vector3.one * 2f, bump.transform.localScale);
    }

    [Fact]
    public void H8_DisplayAtomShowsN0()
    {
        foreach (var culture in new[] { CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("en-US") })
        {
            Host.Reset();
            CultureInfo.CurrentCulture = culture;
            var atom = Atom();
            var d = Make<DisplayAtom>(a => a.atom = atom);
            atom.Value = 12345;
            Host.Frame();
            // Both cultures group thousands with a comma, so N0 turns 12345 into "12,345" either
            // way.
            Assert.Equal("12,345", d.GetComponent<TextMeshProUGUI>().text);
        }
    }

    [Fact]
    public void H9_AccumulatorAddsUnclamped()
    {
        Host.Reset();
        var acc = Make<Accumulator>();
        acc.Add(2f);
        acc.Add(-5f);
        // 2 + (−5) gives −3; the level goes below zero without clamping.
        Assert.Equal(-3f, acc.level);
    }
}
