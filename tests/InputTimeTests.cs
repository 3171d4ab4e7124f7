/*
 * Tests small behaviours driven by input and time, one per test. Each test calls Host.Reset, adds
 * a component and feeds it keys, axes, buttons or frames of a chosen length through Host. It then
 * checks the resulting transform, time scale, light or render settings. Frame lengths are often
 * chosen so that rates and intervals leave remainders, which pins down how leftover time is
 * carried between frames.
 */
using System.Collections.Generic;
using DG.Tweening;
using StandIn;
using TMPro;
using torrirex.common;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// Jobs I1–I17: behaviours driven by input and time.
public class InputTimeTests
{
    static T Make<T>(string name = "Obj") where T : Component => new GameObject(name).AddComponent<T>();
    /// <summary>
    /// Passes when the points are closer than tol, and prints both on failure.
    /// </summary>
    static void Near(Vector3 e, Vector3 a, float tol = 1e-3f) => Assert.True(Vector3.Distance(e, a) < tol, $"expected {e}, got {a}");
    /// <summary>
    /// Compares only red, green and blue; alpha is ignored.
    /// </summary>
    static void Near(Color e, Color a) => Assert.True(Mathf.Abs(e.r - a.r) + Mathf.Abs(e.g - a.g) + Mathf.Abs(e.b - a.b) < 1e-3f, $"expected {e}, got {a}");
    /// <summary>
    /// A press takes two frames, down for one and up for the next, so code that reacts on either
    /// edge sees it.
    /// </summary>
    static void Press(KeyCode k) { Host.Key(k, true); Host.Frame(); Host.Key(k, false); Host.Frame(); }

    [Fact]
    public void I1_ScrollWheelStepsTimeScaleAndQuitResets()
    {
        Host.Reset();
        var text = Make<TextMeshProUGUI>();
        text.gameObject.AddComponent<AdjustTimeScale>();
        Time.timeScale = 0.5f;
        Host.Axis("Mouse ScrollWheel", 0.1f);
        Host.Frame();
        // 0.5 plus one 0.1 wheel step gives 0.6, and fixedDeltaTime scales with it: 0.02 × 0.6 =
        // 0.012.
        Assert.Equal(0.6f, Time.timeScale, 4);
        Assert.Equal(0.012f, Time.fixedDeltaTime, 5);
        Assert.Equal("Time Scale : 0.6", text.text);
        Host.Axis("Mouse ScrollWheel", -0.1f);
        Host.Frame();
        // The -0.1 axis held for two frames steps twice: 0.6 to 0.5 to 0.4.
        Host.Frame();
        Assert.Equal(0.4f, Time.timeScale, 4);
        Host.Axis("Mouse ScrollWheel", 0f);
        // Quitting must restore timeScale 1 and fixedDeltaTime 0.02.
        Host.Quit();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime);
    }

    [Fact]
    public void I2_TabTogglesTheAltTimeScale()
    {
        Host.Reset();
        var set = Make<SetTimescale>();
        set.timeScale = 0.7f;
        set.gameObject.AddComponent<DebugTimescale>().altTimescale = 0.25f;
        // The first frame applies SetTimescale's 0.7, and each Tab press then swaps between it and
        // altTimescale.
        Host.Frame();
        Assert.Equal(0.7f, Time.timeScale);
        Press(KeyCode.Tab);
        Assert.Equal(0.25f, Time.timeScale);
        Press(KeyCode.Tab);
        Assert.Equal(0.7f, Time.timeScale);
    }

    [Fact]
    public void I3_Fire1HeldFiresOnTheFireRateGrid()
    {
        Host.Reset();
        var gun = Make<GunControl>();
        gun.fireRate = 0.3f; // 0.125 s frames leave a remainder
        var shots = new List<float>();
        gun.onFire = new UnityEngine.Events.UnityEvent();
        gun.onFire.AddListener(() => shots.Add(Time.time));
        Host.Button("Fire1", true);
        Host.Run(1f, 0.125f);
        // A shot lands on the first frame at or after each multiple of 0.3. With 0.125 s frames,
        // 0.3, 0.6 and 0.9 fall on 0.375, 0.625 and 1.0, and no shot is fired on the first frame.
        Assert.Equal(new[] { 0.375f, 0.625f, 1f }, shots);
        Host.Button("Fire1", false);
        Host.Run(1f, 0.125f);
        Assert.Equal(3, shots.Count);
    }

    [Fact]
    public void I4_RecoilKicksAndReturns()
    {
        Host.Reset();
        var r = Make<Recoil>();
        r.transform.localPosition = new Vector3(1, 2, 3);
        r.useRotationRecoil = true;
        Host.Frame();
        r.Trigger();
        Host.Run(0.1f, 0.05f);
        // At 0.1 s the kick is 0.1 down in y and -5 degrees of pitch, read as 355.
        Near(new Vector3(1, 1.9f, 3), r.transform.localPosition);
        Assert.Equal(355f, r.transform.localRotation.eulerAngles.x, 1);
        Host.Run(0.3f, 0.05f);
        // By 0.4 s both position and rotation must be back at rest.
        Near(new Vector3(1, 2, 3), r.transform.localPosition);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, r.transform.localRotation), 2);
        r.randomizeRecoil = true;
        r.Trigger();
        Host.Run(0.1f, 0.05f);
        // Randomized, the kick varies by about ±0.021 in y and ±1.1 degrees in pitch, and it must
        // differ from the plain kick.
        Assert.InRange(r.transform.localPosition.y, 1.879f, 1.921f);
        Assert.InRange(r.transform.localRotation.eulerAngles.x, 353.9f, 356.1f);
        Assert.NotInRange(r.transform.localPosition.y, 1.899f, 1.901f); // not the plain kick
        Assert.NotInRange(r.transform.localRotation.eulerAngles.x, 354.95f, 355.05f);
    }

    [Fact]
    public void I5_RotateCameraTurnsTheMainCameraWithTheMouseWithoutRoll()
    {
        Host.Reset();
        var cam = Make<Camera>();
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<RotateCamera>();
        cam.transform.eulerAngles = new Vector3(0, 0, 30);
        Host.Frame(0.1f);
        Near(Vector3.zero, cam.transform.eulerAngles); // the roll is dropped
        Host.Axis("Mouse X", 1f);
        Host.Frame(0.1f);
        // One unit of Mouse X over 0.1 s yaws 8 degrees. Mouse Y then pitches -8, read as 352.
        Near(new Vector3(0, 8, 0), cam.transform.eulerAngles);
        Host.Axis("Mouse X", 0f);
        Host.Axis("Mouse Y", 1f);
        Host.Frame(0.1f);
        Near(new Vector3(352, 8, 0), cam.transform.eulerAngles);
    }

    [Fact]
    public void I6_RotateGameObjectSpinsInFixedSteps()
    {
        Host.Reset();
        var world = Make<RotateGameObject>();
        world.rot_speed_y = 90f;
        var local = Make<RotateGameObject>();
        local.local = true;
        local.rot_speed_x = Mathf.PI / 2f; // radians per second about its up axis
        local.transform.rotation = Quaternion.Euler(0, 30, 0);
        // Fifty 0.02 s steps make one second. The world yaw reaches 90, and the local object goes
        // from 30 to 120.
        Host.Run(1f, 0.02f);
        Near(new Vector3(0, 90, 0), world.transform.eulerAngles, 0.05f);
        Near(new Vector3(0, 120, 0), local.transform.eulerAngles, 0.05f);
    }

    [Fact]
    public void I7_SimpleRotateTurnsAboutY()
    {
        Host.Reset();
        var r = Make<SimpleRotate>();
        r.speed = 90;
        Host.Run(1f, 0.25f);
        // Four 0.25 s frames at 90 degrees per second reach 90 about Y.
        Near(new Vector3(0, 90, 0), r.transform.eulerAngles);
    }

    [Fact]
    public void I8_RotateStepsAtFpsFromARandomStartAndAroundAPivot()
    {
        Host.Reset();
        // Seeding twice lets the test draw the same k that Rotate draws on activation. Each step
        // is 80/8 = 10 degrees.
        Random.InitState(3);
        int k = Random.Range(0, 36);
        Random.InitState(3);
        var go = new GameObject("R");
        go.SetActive(false);
        var r = go.AddComponent<Rotate>();
        r.speed = 80f; r.fps = 8f; r.initialRandom = true;
        go.SetActive(true);
        Assert.Equal(k * 10f, go.transform.eulerAngles.y, 2);
        go.transform.rotation = Quaternion.identity;
        Host.Frame(0.1875f); // 1.5 ticks: one step, the half carried
        Assert.Equal(10f, go.transform.eulerAngles.y, 2);
        Host.Frame(0.1875f);
        // The half tick carried over plus 1.5 more makes two ticks, so the angle goes from 10 to
        // 30.
        Assert.Equal(30f, go.transform.eulerAngles.y, 2);

        Host.Reset();
        var pivot = new GameObject("P").transform;
        pivot.position = new Vector3(1, 0, 0);
        var p = Make<Rotate>("Orbit");
        p.transform.position = new Vector3(2, 0, 0);
        // 720 per second at 8 ticks per second is 90 degrees per tick. One tick carries (2,0,0) a
        // quarter turn about (1,0,0) to (1,0,-1).
        p.speed = 720f; p.fps = 8f; p.pivotTransform = pivot;
        Host.Frame(0.125f);
        Near(new Vector3(1, 0, -1), p.transform.position);
        Assert.Contains("Error: Rotate: pivotTransform is not supported for Space.Self", Host.Logs);
    }

    [Fact]
    public void I9_WobbleTiltsByCentredNoise()
    {
        Host.Reset();
        var w = Make<Wobble>();
        w.transform.localRotation = Quaternion.Euler(0, 30, 0);
        w.speed = 1.3f; w.amount = 20f;
        Host.Run(0.5f, 0.1f);
        float t = Time.time * 1.3f;
        // Rebuilds the expected tilt: Perlin noise at time × speed on rows 0, 1000 and 2000, minus
        // 0.5 to centre it, scaled by amount and applied after the start rotation.
        var n = new Vector3(Mathf.PerlinNoise(t, 0f), Mathf.PerlinNoise(t, 1000f), Mathf.PerlinNoise(t, 2000f)) - 0.5f * Vector3.one;
        Assert.NotEqual(Vector3.zero, n);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 30, 0) * Quaternion.Euler(20f * n), w.transform.localRotation), 2);
    }

    [Fact]
    public void I10_StepWobbleAlternatesAndResetsOnStop()
    {
        Host.Reset();
        var go = new GameObject("W");
        go.SetActive(false);
        var w = go.AddComponent<StepWobble>();
        var rest = go.transform.localRotation = Quaternion.Euler(0, 45, 0);
        go.SetActive(true);
        w.interval = 0.25f;
        w.StartAnimating();
        var z = new List<float>();
        for (int i = 0; i < 4; i++) { Host.Frame(0.125f); z.Add(w.transform.localRotation.eulerAngles.z); }
        // The z tilt flips between +5 and -5 (read as 355) every 0.25 s, giving 5, 355, 355, 5
        // over four 0.125 s frames.
        Assert.Equal(new[] { 5f, 355f, 355f, 5f }, z.ConvertAll(v => Mathf.Round(v)));
        w.StopAnimating();
        // StopAnimating must put the rotation back exactly where it was.
        Assert.Equal(rest, w.transform.localRotation);
    }

    [Fact]
    public void I11_CtrlShiftRReloadsTheScene()
    {
        Host.Reset();
        Host.AddScene(() => new GameObject("Restarter").AddComponent<SceneRestarter>());
        SceneManager.LoadScene(0);
        Host.Frame();
        var first = Object.FindFirstObjectByType<SceneRestarter>();
        // R alone must not reload the scene.
        Press(KeyCode.R);
        Assert.True(first != null);
        Host.Key(KeyCode.LeftControl, true);
        Host.Key(KeyCode.RightShift, true);
        Press(KeyCode.R);
        // Left Control with Right Shift and R reloads: the old restarter is destroyed and the
        // reloaded scene supplies a new one.
        Assert.True(first == null);
        Assert.NotNull(Object.FindFirstObjectByType<SceneRestarter>());
    }

    [Fact]
    public void I12_QuantizeCameraSnapsToThePixelGrid()
    {
        Host.Reset();
        Host.Screen(1600, 1000);
        var cam = Make<Camera>();
        cam.orthographic = true;
        cam.gameObject.AddComponent<QuantizeCamera>();
        cam.transform.position = new Vector3(0.1234f, -0.5678f, -10f);
        Host.Frame();
        // x and y snap to a 0.01 grid, and z is left as it is.
        Near(new Vector3(0.12f, -0.57f, -10f), cam.transform.position, 1e-5f);
    }

    [Fact]
    public void I13_LightFlickersEveryTime()
    {
        Host.Reset();
        var f = Make<WFX_LightFlicker>();
        f.time = 0.25f;
        var light = f.GetComponent<Light>();
        var on = new List<bool>();
        for (int i = 0; i < 6; i++) { Host.Frame(0.125f); on.Add(light.enabled); }
        // With time 0.25 and 0.125 s frames, the light flips every 0.25 s, starting off.
        Assert.Equal(new[] { false, false, true, true, false, false }, on);
    }

    [Fact]
    public void I14_TargetFollowsTheEnabledState()
    {
        Host.Reset();
        var target = new GameObject("Target");
        target.SetActive(false);
        var go = new GameObject("Sync");
        go.SetActive(false);
        var s = go.AddComponent<SyncActiveState>();
        s.target = target;
        go.SetActive(true);
        // The target follows the component: enabling shows it, disabling hides it, and
        // deactivating the GameObject hides it while the component stays enabled.
        Assert.True(target.activeSelf);
        s.enabled = false;
        Assert.False(target.activeSelf);
        s.enabled = true;
        go.SetActive(false);
        Assert.False(target.activeSelf);
    }

    [Fact]
    public void I15_FrameRateFollowsTheField()
    {
        Host.Reset();
        var s = Make<SetFramerate>();
        Host.Frame();
        // 60 is the default, and a changed field is applied on the next frame.
        Assert.Equal(60, Application.targetFrameRate);
        s.targetFrameRate = 24;
        Host.Frame();
        Assert.Equal(24, Application.targetFrameRate);
    }

    [Fact]
    public void I16_EnvironmentLightingSetsAmbientAndSun()
    {
        Host.Reset();
        var env = Make<EnvironmentLighting>();
        // Adding the component sets grey ambient light. Setters apply at once, and re-enabling
        // reapplies the values after RenderSettings were changed elsewhere.
        Assert.Equal(Color.grey, RenderSettings.ambientLight);
        var sun = Make<Light>("Sun");
        env.AmbientColor = Color.red;
        env.SunSource = sun;
        Assert.Equal(Color.red, RenderSettings.ambientLight);
        Assert.Same(sun, RenderSettings.sun);
        RenderSettings.ambientLight = Color.black;
        RenderSettings.sun = null;
        env.enabled = false;
        env.enabled = true;
        Assert.Equal(Color.red, RenderSettings.ambientLight);
        Assert.Same(sun, RenderSettings.sun);
    }

    static RenderTexture Texture(params Color[] px)
    {
        var rt = new RenderTexture(2, 2, 0);
        // Index i goes to x = i % 2 and y = i / 2, so the fourth colour lands at (1,1).
        for (int i = 0; i < 4; i++) rt.SetPixel(i % 2, i / 2, px[i]);
        return rt;
    }

    static ColorFromRenderTexture Sampler(RenderTexture rt, bool light = true)
    {
        var go = new GameObject("Lamp");
        if (light) go.AddComponent<Light>();
        var c = go.AddComponent<ColorFromRenderTexture>();
        c.sourceRenderTexture = rt;
        c.maxBrightness = 0.5f;
        return c;
    }

    [Fact]
    public void I17_LightTakesTheTexturesColour()
    {
        Host.Reset();
        // The four pixels average to (0.8, 0.4, 0.4).
        var rt = Texture(new Color(1f, .4f, .4f), new Color(.6f, .4f, .4f), new Color(.8f, .2f, .6f), new Color(.8f, .6f, .2f));
        var avg = Sampler(rt);
        var centre = Sampler(rt);
        centre.useAverageColor = false;
        var sat = Sampler(rt);
        sat.saturationMultiplier = 2f;
        Host.Frame();
        Near(new Color(.4f, .2f, .2f), avg.targetLight.color); // V 0.8 × 0.5
        // Without averaging, the sampled pixel is (1,1), which is (0.8, 0.6, 0.2) halved to (0.4,
        // 0.3, 0.1).
        Near(new Color(.4f, .3f, .1f), centre.targetLight.color);
        Near(new Color(.5f, .1298f, .1298f), sat.targetLight.color); // twice as far from grey, V capped by the curve
        for (int i = 0; i < 4; i++) rt.SetPixel(i % 2, i / 2, new Color(.2f, .2f, .6f));
        Host.Run(0.1f, 0.05f);
        // Pixels changed to (0.2, 0.2, 0.6) are picked up on later frames and halved to (0.1, 0.1,
        // 0.3).
        Near(new Color(.1f, .1f, .3f), avg.targetLight.color);
    }

    [Fact]
    public void I17_BlackStaysBlackAndMissingPartsDisable()
    {
        Host.Reset();
        var black = Sampler(Texture(Color.black, Color.black, Color.black, Color.black));
        black.brightnessCurve = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 1f));
        var noLight = Sampler(Texture(Color.white, Color.white, Color.white, Color.white), light: false);
        var noTexture = Sampler(null);
        Host.Frame();
        // A curve starting at 0.5 must not lift black: a zero-brightness colour stays black.
        Near(Color.black, black.targetLight.color);
        // A missing Light or render texture disables the component and logs the matching error.
        Assert.False(noLight.enabled);
        Assert.False(noTexture.enabled);
        Assert.Contains("Error: ColorFromRenderTexture: No Light component found on this object!", Host.Logs);
        Assert.Contains("Error: ColorFromRenderTexture: No source render texture assigned!", Host.Logs);
    }
}

