using System;
using System.Collections.Generic;
using System.Linq;
using Plundertools;
using StandIn;
using UnityEngine;
using UnityHawk;
using Xunit;

// The emulator TV demo (jobs F1–F9): each test builds its emulators in code and runs frames.
public class EmulatorTVTests
{
    // An emulator object as the scene has it: a capture of its screen, an audio source.
    static Emulator Emu(string name, Action<GameObject> before = null)
    {
        // before runs ahead of AddComponent<Emulator>, so a test can place components such as
        // SwapController before the emulator exists.
        var go = new GameObject(name);
        go.AddComponent<CaptureTexture>();
        go.AddComponent<AudioSource>();
        before?.Invoke(go);
        return go.AddComponent<Emulator>();
    }

    /// <summary>
    /// An emulator counts as shown when its capture component is enabled.
    /// </summary>
    static bool Captures(Emulator e) => e.GetComponent<CaptureTexture>().enabled;

    static void Tap(KeyCode key)
    {
        // One tap: press for a frame, release on the next.
        Host.Key(key, true); Host.Frame();
        Host.Key(key, false); Host.Frame();
    }

    [Fact]
    public void F1_CycleEmulators_NextKeyMovesAfterDelayAndWraps()
    {
        Host.Reset();
        var emus = new[] { Emu("A"), Emu("B"), Emu("C") };
        var cycle = new GameObject("Cycle").AddComponent<CycleEmulators>();
        cycle.emulators = emus.ToList();
        cycle.delay = 0.5f;
        // After the first frame only the first emulator is shown, yet all three are running.
        Host.Frame();
        Assert.Equal(new[] { true, false, false }, emus.Select(Captures));
        Assert.All(emus, e => Assert.True(e.IsRunning));

        Tap(KeyCode.Z);
        // The switch waits for the delay: 0.3 s after the tap the first is still shown, and by 0.6
        // s the second is.
        Host.Run(0.3f);
        Assert.True(Captures(emus[0]));
        Host.Run(0.3f);
        Assert.Equal(new[] { false, true, false }, emus.Select(Captures));
        // With pauseInactive on, as left here, the hidden emulator is paused, not muted.
        Assert.True(emus[0].IsPaused);
        Assert.False(emus[0].IsMuted);

        // With pauseInactive off, the outgoing emulator is muted and keeps running instead.
        cycle.pauseInactive = false;
        Tap(KeyCode.Z); Host.Run(0.6f);
        Assert.Equal(new[] { false, false, true }, emus.Select(Captures));
        Assert.True(emus[1].IsMuted);
        Assert.False(emus[1].IsPaused);

        // Past the last emulator the cycle wraps to the first, which is unpaused.
        Tap(KeyCode.Z); Host.Run(0.6f);
        Assert.Equal(new[] { true, false, false }, emus.Select(Captures));
        Assert.False(emus[0].IsPaused);
        Assert.True(emus[2].IsMuted);
    }

    [Fact]
    public void F2_DoubleFPS_DeathLoadsOthersDeathState_HurtCycles_BadHexSkipped()
    {
        Host.Reset();
        var a = Emu("A");
        var b = Emu("B");
        var cycle = new GameObject("Cycle").AddComponent<CycleEmulators>();
        cycle.emulators = new List<Emulator> { a, b };
        DoubleFPSController.HealthAddress Health(Emulator e, string hex, uint marker)
        {
            // Each entry's death state holds a distinct marker byte at 0x80, so the test can tell
            // which state was loaded.
            var death = ScriptableObject.CreateInstance<Savestate>();
            death.WriteUnsigned(0x80, marker, 1);
            return new DoubleFPSController.HealthAddress { emulator = e, hexAddress = hex, size = 1, deathState = death };
        }
        var fps = new GameObject("FPS").AddComponent<DoubleFPSController>();
        fps.cycleEmulators = cycle;
        // The bad entry comes first: it must be skipped, not end the setup.
        fps.healthAddresses = new List<DoubleFPSController.HealthAddress>
            { Health(Emu("C"), "0xZZ", 9), Health(a, "10", 1), Health(b, "10", 2) };
        // The health byte at 0x10 starts at 5 on both; "10" is read as hex 0x10.
        a.WriteUnsigned(0x10, 5, 1);
        b.WriteUnsigned(0x10, 5, 1);
        Host.Frame();
        Assert.Contains("Warning: Invalid hex address: 0xZZ", Host.Logs);

        // A drop in A's health switches the view to B and pauses A.
        a.WriteUnsigned(0x10, 3, 1);
        Host.Frame();
        Assert.True(Captures(b) && !Captures(a) && a.IsPaused);

        // B's health reaching 0 loads the death state of A's entry into A: marker 1 appears there,
        // while B's byte stays 0.
        b.WriteUnsigned(0x10, 0, 1);
        Host.Frame();
        Assert.Equal(1u, a.ReadUnsigned(0x80, 1));
        Assert.Equal(0u, b.ReadUnsigned(0x80, 1));
    }

    /// <summary>
    /// Reaches FreezeMemory's private freezes list so entries can be added in code.
    /// </summary>
    static List<FreezeMemory.Freeze> Entries(FreezeMemory fm) =>
        (List<FreezeMemory.Freeze>)typeof(FreezeMemory).GetField("freezes",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(fm);

    [Fact]
    public void F3_FreezeMemory_HoldsEnabledEntries_UntickAndDisableRelease_BadAddressThrows()
    {
        Host.Reset();
        var emu = Emu("Emu");
        var fm = emu.gameObject.AddComponent<FreezeMemory>();
        var lives = new FreezeMemory.Freeze { name = "lives", hexAddress = "1A", size = 1 };
        var time = new FreezeMemory.Freeze { name = "time", hexAddress = "20", size = 2 };
        Entries(fm).AddRange(new[] { lives, time });
        emu.WriteUnsigned(0x1A, 5, 1);
        emu.WriteUnsigned(0x20, 0x1234, 2);
        // The first frame freezes each enabled entry at its current value: 5 and 0x1234.
        Host.Frame();

        // Writes after the freeze are undone on the next frame.
        emu.WriteUnsigned(0x1A, 9, 1);
        emu.WriteUnsigned(0x20, 0, 2);
        Host.Frame();
        Assert.Equal(5u, emu.ReadUnsigned(0x1A, 1));
        Assert.Equal(0x1234u, emu.ReadUnsigned(0x20, 2));

        lives.enabled = false;
        // Validate applies the edit: the unticked entry is released while the other stays frozen.
        Host.Validate(fm);
        emu.WriteUnsigned(0x1A, 9, 1);
        Host.Frame();
        Assert.Equal(9u, emu.ReadUnsigned(0x1A, 1));
        Assert.True(emu.IsFrozen(0x20));

        time.hexAddress = "22"; // an edit of an applied entry moves its freeze
        Host.Validate(fm);
        Assert.False(emu.IsFrozen(0x20));
        Assert.True(emu.IsFrozen(0x22));

        // Disabling the component releases every freeze, so the write sticks.
        fm.enabled = false;
        emu.WriteUnsigned(0x22, 7, 2);
        Host.Frame();
        Assert.Equal(7u, emu.ReadUnsigned(0x22, 2));

        fm.enabled = true;
        Entries(fm).Add(new FreezeMemory.Freeze { hexAddress = "0x30", size = 1 });
        // A 0x-prefixed address throws from validation rather than warning.
        Assert.Throws<Exception>(() => Host.Validate(fm));
    }

    [Fact]
    public void F4_WatchMemory_LatestValueReachesEvent_BadHexWarned()
    {
        Host.Reset();
        var emu = Emu("Emu");
        var watch = new GameObject("Watch").AddComponent<WatchMemory>();
        watch.emulator = emu;
        watch.hexAddress = "40";
        watch.size = 2;
        // Each change of the watched 2-byte value should reach the listeners once.
        watch.onValueChanged = new UnityEngine.Events.UnityEvent<uint>();
        var seen = new List<uint>();
        watch.onValueChanged.AddListener(seen.Add);
        var bad = new GameObject("Bad").AddComponent<WatchMemory>();
        bad.emulator = emu;
        bad.hexAddress = "0x40";
        Host.Frame();
        Assert.Contains("Warning: Invalid hex address: 0x40", Host.Logs);

        emu.WriteUnsigned(0x40, 300, 2);
        // Two frames follow each write, yet each value arrives once, so unchanged frames raise
        // nothing.
        Host.Frame(); Host.Frame();
        emu.WriteUnsigned(0x40, 0x1234, 2);
        Host.Frame(); Host.Frame();
        Assert.Equal(new uint[] { 300, 0x1234 }, seen);
    }

    [Fact]
    public void F5_MarioTV_TurokHiddenUntilActivated_MaterialAnimates_TurokValueDrivesMario()
    {
        Host.Reset();
        var mario = Emu("Mario");
        var turok = Emu("Turok");
        var tv = new GameObject("TV").AddComponent<MarioTVController>();
        tv.marioEmulator = mario;
        tv.turokEmulator = turok;
        tv.marioMaterial = new Material((Shader)null);
        tv.animationDuration = 2f;
        // On the first frame the second emulator starts running but paused, hidden and muted.
        Host.Frame(0.05f);
        Assert.True(turok.IsRunning && turok.IsPaused);
        Assert.False(Captures(turok));
        Assert.True(turok.GetComponent<AudioSource>().mute);

        // At 1 s of the 2 s animation (p = 0.5) the hue shift is 0.25, half its end value 0.5, and
        // background alpha follows 0.25 × (1 − ln(p(e − 1) + 1)), which falls to 0 at p = 1.
        Host.Run(0.95f, 0.05f);
        Assert.Equal(0.25f, tv.marioMaterial.GetFloat("_HueShift"), 3);
        float log = Mathf.Log(0.5f * (Mathf.Exp(1f) - 1f) + 1f);
        Assert.Equal(0.25f * (1f - log), tv.marioMaterial.GetFloat("_BackgroundAlpha"), 3);
        Host.Run(1f, 0.05f);
        Assert.Equal(0.5f, tv.marioMaterial.GetFloat("_HueShift"), 3);
        Assert.Equal(0f, tv.marioMaterial.GetFloat("_BackgroundAlpha"), 3);

        // Before activation, the value written into the second emulator does not reach the first.
        turok.WriteUnsigned(0x2C1585, 15, 1);
        Host.Frame();
        Assert.Equal(0u, mario.ReadUnsigned(0x33B21E, 2));
        // Activation shows, unmutes and unpauses the second emulator; the next frame writes a
        // value derived from it into the first.
        tv.ActivateTurok();
        Assert.True(Captures(turok));
        Assert.False(turok.GetComponent<AudioSource>().mute);
        Assert.False(turok.IsPaused);
        Host.Frame();
        Assert.Equal(1088u, mario.ReadUnsigned(0x33B21E, 2));
    }

    [Fact]
    public void F6_SwapController_EventsGoToChosenController()
    {
        Host.Reset();
        // SwapController is placed before the Emulator is added.
        var emu = Emu("Emu", go => go.AddComponent<SwapController>().controller = Controller.P2);
        Host.Frame();
        // Events sent for P1 and P3 both arrive as P2.
        emu.inputProvider.AddInputEvent(new InputEvent("A", 1, Controller.P1, false));
        emu.inputProvider.AddInputEvent(new InputEvent("Start", 1, Controller.P3, false));
        Host.Frame();
        Assert.Equal(new[] { "P2 A=1", "P2 Start=1" }, emu.ReceivedInputs.Select(i => i.ToString()));
    }

    [Fact]
    public void F7_Tap_PressNowReleaseAfterDuration()
    {
        Host.Reset();
        var emu = Emu("Emu");
        var tap = emu.gameObject.AddComponent<_20251126SimulateButtonTap>();
        tap.controller = Controller.P2;
        tap.buttonName = "B";
        Host.Frame();
        // The tap presses at once and releases after 0.5 s: the press arrives next frame, and the
        // release not by 0.4 s but by 0.6 s.
        tap.Tap(0.5f);
        Host.Frame();
        Assert.Equal(new[] { "P2 B=1" }, emu.ReceivedInputs.Select(i => i.ToString()));
        Host.Run(0.4f);
        Assert.Single(emu.ReceivedInputs);
        Host.Run(0.2f);
        Assert.Equal(new[] { "P2 B=1", "P2 B=0" }, emu.ReceivedInputs.Select(i => i.ToString()));
    }

    [Fact]
    public void F8_OrderedCapture_ListOrderSkipsDisabledAndInactive()
    {
        Host.Reset();
        var screen = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        screen.SetPixel(0, 0, Color.red);
        CaptureTexture Cap(string name, Texture source)
        {
            var c = new GameObject(name).AddComponent<CaptureTexture>();
            c.source = source;
            c.target = new RenderTexture(1, 1, 0);
            return c;
        }
        // Each capture reads the previous one's target, so only list order passes red down the chain.
        var first = Cap("First", screen);
        var second = Cap("Second", first.target);
        var off = Cap("Off", screen);
        off.enabled = false;
        var hidden = Cap("Hidden", screen);
        hidden.gameObject.SetActive(false);
        var ordered = new GameObject("Ordered").AddComponent<OrderedCapture>();
        ordered.captures = new List<CaptureTexture> { first, second, off, hidden };
        Host.Frame();
        Assert.Equal(Color.red, second.target.GetPixel(0, 0));
        // Disabled and inactive captures are skipped, so their counts stay 0, while the two live
        // ones run once each.
        Assert.Equal(new[] { 1, 1, 0, 0 }, ordered.captures.Select(c => c.captureCount));
    }

    [Fact]
    public void F9_ControllerModel_StickTiltsWithAxes_ButtonSinksWhileHeld()
    {
        Host.Reset();
        var model = new GameObject("Controller").AddComponent<TVDemoControllerController>();
        model.thumbstick = new GameObject("Stick").transform;
        model.buttonA = new GameObject("A").transform;
        model.buttonB = new GameObject("B").transform;
        model.buttonA.localPosition = model.buttonB.localPosition = new Vector3(0f, 1f, 0f);
        // Full right and half forward with A held, run for 3 s before reading the settled pose.
        Host.Axis("Horizontal", 1f);
        Host.Axis("Vertical", 0.5f);
        Host.Key(KeyCode.A, true);
        Host.Run(3f);
        var e = model.thumbstick.localRotation.eulerAngles;
        // Vertical 0.5 tilts x by 7.5° and Horizontal 1 tilts z by -15° (345°), i.e. 15° per unit
        // of axis.
        Assert.Equal(7.5f, e.x, 2);
        Assert.Equal(345f, e.z, 2);
        // The held button sinks by 0.1, while the other stays at 1.
        Assert.Equal(0.9f, model.buttonA.localPosition.y, 3);
        Assert.Equal(1f, model.buttonB.localPosition.y, 3);

        Host.Key(KeyCode.A, false);
        Host.Axis("Horizontal", 0f);
        Host.Run(3f);
        Assert.Equal(1f, model.buttonA.localPosition.y, 3);
        // After release and recentring, the button is back up and only the vertical tilt remains.
        Assert.Equal(0f, Quaternion.Angle(model.thumbstick.localRotation, Quaternion.Euler(7.5f, 0f, 0f)), 1);
    }
}
