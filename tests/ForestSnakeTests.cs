/*
 * Drives a snake game scene through the StandIn Host, which supplies frames, mouse and key input,
 * time and captured log lines. Build assembles a fresh scene after Host.Reset, wiring private
 * fields by reflection while each object is still inactive. The tests then step frames and assert
 * on bone positions, the shared ForestSnakeSessionState.GameplayActive flag, the score variable,
 * live gems and logged text. D7 to D9 test the score label, the bob animation and the seeded
 * random streams without the rest of the scene.
 */
using System;
using System.Linq;
using System.Reflection;
using StandIn;
using TMPro;
using torrirex.common;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Xunit;

public class ForestSnakeTests
{
    /// <summary>
    /// Writes a field by name through reflection, which reaches private serialized fields. GetField
    /// returns null for a misspelt name or for a private field declared on a base class, so
    /// SetValue then throws and fails the test.
    /// </summary>
    static void Set(object o, string field, object v) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, v);

    /// <summary>
    /// Holds the references the tests read after Build. Only one of snake and physics is set,
    /// chosen by Build's physics flag, and director stays null when Build skips it.
    /// </summary>
    class Scene
    {
        public Camera cam;
        public Transform[] bones = new Transform[5];
        public SnakeController snake;
        public SnakePhysicsController physics;
        public SnakeGameOverDirector director;
        public GemSpawner spawner;
        public IntVariable score;
        public GemCollectable gemPrefab;
        public FallingSword swordPrefab;
        public BoxCollider bounds, swordArea;
    }

    // A floor, an armature of five bones (head at the origin, body along -Z), a top-down camera, a gem spawner
    // over a 3×3 box round the head, an RNG host, a score, a sword prefab and a sword area far off; then the director.
    static Scene Build(bool physics = false, int seed = 7, bool director = true)
    {
        Host.Reset();
        var s = new Scene();
        s.cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The camera sits 20 above the origin, pitched 90 degrees to look straight down, so Point
        // can map ground positions to screen positions.
        s.cam.transform.position = new Vector3(0f, 20f, 0f);
        s.cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        var floor = new GameObject("Floor").transform;

        var root = new GameObject("Snake");
        // The root stays inactive while the motor is added and wired, so the motor's Awake and
        // OnEnable only run on activation, after floor, armature and camera are set.
        root.SetActive(false);
        Transform parent = new GameObject("Armature").transform;
        parent.SetParent(root.transform, false);
        var armature = parent;
        // Each bone is parented to the one before and sits one unit along its parent's local up.
        // Bone 0's rotation turns that up into -Z, so the bones lie at z 0, -1, -2, -3 and -4.
        for (int i = 0; i < 5; i++)
        {
            var bone = new GameObject("Bone" + i).transform;
            bone.SetParent(parent, false);
            if (i == 0) bone.rotation = Quaternion.Euler(-90f, 0f, 0f); // local +Y points down the chain (-Z)
            else bone.localPosition = Vector3.up;
            s.bones[i] = parent = bone;
        }
        // The ternary assigns either s.physics or s.snake and leaves the other null; both motor
        // types get the same three fields.
        MonoBehaviour motor = physics
            ? s.physics = root.AddComponent<SnakePhysicsController>()
            : s.snake = root.AddComponent<SnakeController>();
        Set(motor, "floor", floor);
        Set(motor, "armature", armature);
        Set(motor, "targetCamera", s.cam);
        root.SetActive(true);

        s.score = ScriptableObject.CreateInstance<IntVariable>();
        var gem = Host.Prefab("Gem");
        var sphere = gem.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        s.gemPrefab = gem.AddComponent<GemCollectable>();
        Set(s.gemPrefab, "score", s.score);
        // The curve rises from 1 to 2 at half time and falls to 0; D5 checks the peak of 2.
        Set(s.gemPrefab, "pickupScaleCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 2f), new Keyframe(1f, 0f)));

        var spawnerGo = new GameObject("Spawner");
        spawnerGo.SetActive(false);
        s.bounds = spawnerGo.AddComponent<BoxCollider>();
        s.bounds.isTrigger = true;
        // Zero height makes the spawn area a flat 3 by 3 square centred on the head's start at the
        // origin.
        s.bounds.size = new Vector3(3f, 0f, 3f);
        s.spawner = spawnerGo.AddComponent<GemSpawner>();
        Set(s.spawner, "bounds", s.bounds);
        Set(s.spawner, "gemPrefab", gem);
        spawnerGo.SetActive(true);

        var sword = Host.Prefab("Sword");
        sword.AddComponent<BoxCollider>().size = new Vector3(0.3f, 1.5f, 0.3f);
        s.swordPrefab = sword.AddComponent<FallingSword>();
        s.swordArea = new GameObject("SwordArea").AddComponent<BoxCollider>();
        s.swordArea.isTrigger = true;
        s.swordArea.size = new Vector3(0.1f, 0f, 0.1f);
        // The sword area is a tiny patch 8 up at x 100, far from the snake, so swords only reach
        // the snake after D3 moves the area over the head.
        s.swordArea.transform.position = new Vector3(100f, 8f, 0f);
        new GameObject("Rng").AddComponent<MultiStreamRandomHost>();
        if (director) AddDirector(s, seed);
        return s;
    }

    static void AddDirector(Scene s, int seed = 7)
    {
        var go = new GameObject("Director");
        // The director stays inactive while its fields are filled, so seed, a 0.5 to 1 second
        // sword interval and a 1 second restart delay are set before it starts.
        go.SetActive(false);
        s.director = go.AddComponent<SnakeGameOverDirector>();
        s.director.gemSpawner = s.spawner;
        s.director.score = s.score;
        s.director.seed = seed;
        s.director.swordPrefab = s.swordPrefab;
        s.director.swordArea = s.swordArea;
        s.director.swordIntervalMin = 0.5f;
        s.director.swordIntervalMax = 1f;
        s.director.restartDelay = 1f;
        go.SetActive(true);
    }

    /// <summary>
    /// Moves the mouse to the screen point where the world position projects, so the snake is aimed
    /// at ground positions.
    /// </summary>
    static void Point(Scene s, Vector3 world) => Host.MousePosition = s.cam.WorldToScreenPoint(world);
    static float FlatDistance(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, 0f, a.z - b.z).magnitude;
    /// <summary>
    /// Cosine of the angle between the two vectors. Asserting 1 to four places checks that they
    /// point the same way, whatever their lengths.
    /// </summary>
    static float Along(Vector3 a, Vector3 b) => Vector3.Dot(a.normalized, b.normalized);
    static GemCollectable[] Gems() => UnityEngine.Object.FindObjectsByType<GemCollectable>(FindObjectsSortMode.None);
    /// <summary>
    /// Counts 1/60 per frame up to max and checks done before each frame. A condition that is
    /// already true runs no frame, and reaching max passes silently, so the callers still assert
    /// the outcome.
    /// </summary>
    static void RunUntil(Func<bool> done, float max = 10f) { for (float t = 0; !done() && t < max; t += 1f / 60f) Host.Frame(); }

    [Fact]
    public void D1_HeadFollowsThePointerAndTheBodyFollowsAtSpacing()
    {
        var s = Build();
        Host.Frame();
        var goal = new Vector3(4f, 0f, 3f);
        Point(s, goal);
        Host.Mouse(0, true);
        Host.Run(3f);
        // Three seconds with the button held are enough for the head to reach (4, 0, 3). The body
        // must then sit exactly one unit per link, and bone 1's up must point at bone 2.
        Assert.Equal(0f, FlatDistance(s.bones[0].position, goal), 2);
        for (int i = 1; i < 5; i++) Assert.Equal(1f, FlatDistance(s.bones[i].position, s.bones[i - 1].position), 3);
        Assert.Equal(1f, Along(s.bones[1].up, s.bones[2].position - s.bones[1].position), 4);

        // An obstacle box over bone 3 pushes it out.
        var cap = s.bones[3].GetComponent<CapsuleCollider>();
        var before = s.bones[3].position;
        var wall = new GameObject("Obstacle").AddComponent<BoxCollider>();
        // A 0.6 wide box centred half a unit beside bone 3's capsule overlaps it. One frame must
        // push the bone more than 0.1 and leave the two colliders apart.
        wall.transform.position = cap.bounds.center + new Vector3(0.5f, 0f, 0f);
        wall.size = new Vector3(0.6f, 1f, 0.6f);
        Host.Frame();
        Assert.True(Vector3.Distance(before, s.bones[3].position) > 0.1f);
        Assert.False(Physics.ComputePenetration(cap, cap.transform.position, cap.transform.rotation,
            wall, wall.transform.position, wall.transform.rotation, out _, out _));

        // Frozen, or outside a round, nothing moves.
        var head = s.bones[0].position;
        // The button is still held here, so only the freeze keeps the head still.
        Point(s, new Vector3(-4f, 0f, 0f));
        s.snake.SetMovementFrozen(true);
        Host.Run(0.3f);
        Assert.Equal(head, s.bones[0].position);
        // Ending the round by a sword hit means unfreezing must still leave the head in place,
        // since no round is active.
        s.director.NotifySwordHit(Vector3.zero, s.snake, null);
        s.snake.SetMovementFrozen(false);
        Host.Run(0.5f);
        Assert.Equal(head, s.bones[0].position);

        // A lone snake after a scene whose round was running (a Reset destroys that director).
        Build();
        Host.Frame();
        s = Build(director: false);
        Point(s, goal);
        Host.Mouse(0, true);
        Host.Run(0.5f);
        // With the button held, the lone snake must stay at the origin: the earlier scene's
        // running round must not let it move once that director is gone.
        Assert.Equal(Vector3.zero, s.bones[0].position);

        // Back along its own diagonal body, 1.55 to the side, the head is not held back.
        s = Build();
        Host.Frame();
        Host.Mouse(0, true);
        // The offset has length sqrt(2.42), about 1.556. It moves the target off the diagonal the
        // body lies along after the first move.
        var side = new Vector3(1.1f, 0f, -1.1f);
        Point(s, new Vector3(4f, 0f, 4f));
        Host.Run(2f);
        Point(s, new Vector3(4f, 0f, 4f) + side);
        Host.Run(1f);
        head = s.bones[0].position;
        // The new target lies back past the body, so the head's path runs along its own body. More
        // than 9.8 of the 10 units that one second allows means the head is hardly held back.
        Point(s, new Vector3(-4f, 0f, -4f) + side);
        Host.Run(1f);
        Assert.True(Vector3.Distance(head, s.bones[0].position) > 9.8f); // moveSpeed 10
    }

    [Fact]
    public void D2_PhysicsHeadMovesTowardThePointerAndStopsShortOfAWall()
    {
        var s = Build(physics: true);
        // Only layer 8 counts as an obstacle, so the wall is put on layer 8.
        Set(s.physics, "obstacleLayers", (LayerMask)(1 << 8));
        var wall = new GameObject("Wall") { layer = 8 }.AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(3f, 0f, 0f);
        // The wall spans x 2.75 to 3.25, so the head, aimed at x 6, must stop with its capsule
        // edge 0.02 short, at about x 2.73.
        wall.size = new Vector3(0.5f, 2f, 4f);
        var rest = s.bones.Select(b => b.position).ToArray();
        Point(s, new Vector3(6f, 0f, 0f));
        Host.Run(0.1f);
        Assert.True(s.bones[0].position.x > 0.5f);
        // The pointer lies on the X axis, so the head must not drift in z.
        Assert.Equal(0f, s.bones[0].position.z, 3);

        Host.Run(2f);
        var head = s.bones[0].GetComponent<CapsuleCollider>();
        Assert.Equal(wall.bounds.min.x - 0.02f, head.bounds.max.x, 2);

        // Frozen it stays; restored it is at rest.
        var at = s.bones[0].position;
        s.physics.SetMovementFrozen(true);
        Point(s, new Vector3(-4f, 0f, 0f));
        Host.Run(0.3f);
        Assert.Equal(at, s.bones[0].position);
        // RestoreRestPose must return every bone exactly to its position from before any movement.
        s.physics.RestoreRestPose();
        Assert.Equal(rest, s.bones.Select(b => b.position).ToArray());

        // Enabled again, the body is still hinged to the head's new body.
        s.physics.enabled = false;
        s.physics.enabled = true;
        Assert.Same(s.bones[0].GetComponent<Rigidbody>(), s.bones[1].GetComponent<HingeJoint>().connectedBody);
    }

    [Fact]
    public void D3_ASwordOnTheSnakeEndsTheRoundAndTheNextStartsFromRest()
    {
        var s = Build();
        // A leftover score of 5 must be cleared to 0 when the first frame starts a round, and that
        // round must also spawn exactly one gem.
        s.score.Value = 5;
        Host.Frame();
        Assert.True(ForestSnakeSessionState.GameplayActive);
        Assert.Equal(0, s.score.Value);
        Assert.Single(Gems());
        var rest = s.bones.Select(b => b.position).ToArray();

        Point(s, new Vector3(3f, 0f, 2f));
        Host.Mouse(0, true);
        Host.Run(1.5f);
        Host.Mouse(0, false);
        Host.Run(0.5f);
        var head = s.bones[0].position;
        // Moving the sword area 8 above the head lets a falling sword hit it. RunUntil waits up to
        // its ten second default for the round to end.
        s.swordArea.transform.position = new Vector3(head.x, 8f, head.z);
        RunUntil(() => !ForestSnakeSessionState.GameplayActive);
        Assert.False(ForestSnakeSessionState.GameplayActive);
        Assert.True(s.snake.IsMovementFrozen);
        Assert.Contains(Host.Logs, l => l.StartsWith("Log: SnakeGameOverDirector: sword hit Snake"));
        // The gems are only gone a frame later, since Unity destroys objects at the end of the
        // frame.
        Host.Frame();
        Assert.Empty(Gems());

        // After restartDelay the next round must be active and unfrozen, with the bones back at
        // rest and one new gem.
        Host.Run(s.director.restartDelay);
        Assert.True(ForestSnakeSessionState.GameplayActive);
        Assert.False(s.snake.IsMovementFrozen);
        Assert.Equal(rest, s.bones.Select(b => b.position).ToArray());
        Assert.Single(Gems());
    }

    [Fact]
    public void D4_TheGemLiesInTheBoxClearOfTheHeadTheSameForTheSameSeed()
    {
        // Builds a fresh scene for a seed and returns where its single gem landed. The gem must
        // lie inside the spawner box and at least 1.07 from the head on the ground.
        Vector3 GemFor(int seed)
        {
            var s = Build(seed: seed);
            Host.Frame();
            var p = Gems().Single().transform.position;
            Assert.True(s.bounds.bounds.Contains(p));
            Assert.True(FlatDistance(p, s.bones[0].position) >= 0.5f + 0.22f + 0.35f);
            return p;
        }
        // Seeds 1 to 8 must not all give one spot, and seed 3, index 2 here, must give the same
        // spot again in a new scene.
        var first = Enumerable.Range(1, 8).Select(GemFor).ToArray();
        Assert.True(first.Distinct().Count() > 1);
        Assert.Equal(first[2], GemFor(3));
    }

    [Fact]
    public void D5_TheHeadCollectsTheGemOnce()
    {
        var s = Build();
        var prefab = s.gemPrefab.transform;
        // The Bob child and the sound are added to the prefab before the first frame, so the
        // spawned gem gets copies of both.
        new GameObject("Bob").transform.SetParent(prefab, false);
        prefab.GetChild(0).gameObject.AddComponent<BobAnimation>();
        var audio = new GameObject("Sound").AddComponent<AudioSource>();
        (audio.clip, audio.playOnAwake) = (AudioClip.Create("Pickup", 44100, 1, 44100, false), false);
        audio.transform.SetParent(prefab, false);
        Set(s.gemPrefab, "pickupAudioSource", audio);
        Host.Frame();
        var gem = Gems().Single();
        var (bob, sound) = (gem.transform.GetChild(1), gem.GetComponentInChildren<AudioSource>());
        var halo = gem.GetComponentInChildren<MeshRenderer>().transform;
        // With the camera moved to the side, the halo's forward must point at the camera, not just
        // straight up.
        s.cam.transform.position = new Vector3(6f, 20f, 0f);
        Host.Run(0.2f); // the gem bobs
        Assert.Equal("ForestSnake/GemHalo", halo.GetComponent<MeshRenderer>().sharedMaterial.shader.name);
        var mask = (Texture2D)typeof(GemCollectable).GetField("s_haloMaskTex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Equal((0f, 1f), (mask.GetPixel(64, 64).a, mask.GetPixel(111, 64).a)); // a ring: clear centre, full at r 0.75
        Assert.Equal(1f, Along(halo.forward, s.cam.transform.position - halo.position), 4);

        Point(s, gem.transform.position);
        Host.Mouse(0, true);
        RunUntil(() => s.score.Value > 0);
        Assert.Equal(1, s.score.Value);
        // Collecting must stop the bob with the child back at local height 0.
        Assert.Equal(0f, bob.localPosition.y); // stopped at rest
        // Nulling the prefab's curve only affects gems spawned later. The gem being collected
        // keeps its own curve, so its scale still peaks near 2.
        Set(s.gemPrefab, "pickupScaleCurve", null);
        float peak = 0f;
        // Tracks the largest scale for up to two seconds while the gem exists; a destroyed Unity
        // object tests false, which ends the loop.
        RunUntil(() => { if (gem) peak = Mathf.Max(peak, gem.transform.localScale.x); return !gem; }, 2f);
        Assert.Equal(2f, peak, 1);
        Assert.True(gem == null);
        // The sound must be unparented and still playing after the gem is destroyed, and the score
        // must stay 1, so one gem counts once.
        Assert.True(sound && sound.isPlaying && sound.transform.parent == null);
        Assert.Equal(1, s.score.Value);
        var next = Gems().Single();

        // A gem without a curve is destroyed at once, with its error; the next one still comes.
        Point(s, next.transform.position);
        // This gem has no curve. It must still score, be destroyed at once, log an error naming
        // pickupScaleCurve, and be replaced.
        RunUntil(() => s.score.Value > 1);
        Assert.True(next == null);
        Assert.Contains(Host.Logs, l => l.StartsWith("Error: [GemCollectable]") && l.Contains("pickupScaleCurve"));
        Assert.Single(Gems());
    }

    [Fact]
    public void D6_ASwordWithoutADirectorWarnsAndStaysLive()
    {
        var s = Build(director: false);
        // Turning gravity off on the prefab keeps the spawned sword hovering half a unit above the
        // head.
        s.swordPrefab.GetComponent<Rigidbody>().useGravity = false;
        var sword = UnityEngine.Object.Instantiate(s.swordPrefab, s.bones[0].position + Vector3.up * 0.5f, Quaternion.identity);
        Host.Run(0.1f);
        Assert.Contains("Warning: FallingSword: No SnakeGameOverDirector in scene.", Host.Logs);
        // Without a director the sword logs a warning but keeps trigger colliders and frozen
        // rotation.
        Assert.All(sword.GetComponentsInChildren<Collider>(), c => Assert.True(c.isTrigger));
        Assert.Equal(RigidbodyConstraints.FreezeRotation, sword.GetComponent<Rigidbody>().constraints & RigidbodyConstraints.FreezeRotation);

        AddDirector(s);
        Host.Run(0.1f);
        // The new director's round starts, and the hovering sword ends it within 0.1 s.
        Assert.False(ForestSnakeSessionState.GameplayActive);
        Host.Run(s.director.restartDelay + 0.5f);
        Assert.True(ForestSnakeSessionState.GameplayActive);
        // After the restart, only that one hit is logged, and six seconds later the sword has been
        // destroyed.
        Assert.Single(Host.Logs, l => l.Contains("sword hit"));
        Host.Run(6f);
        Assert.True(sword == null);
    }

    [Fact]
    public void D7_ScoreShowsDigitHuesAndBounces()
    {
        Host.Reset();
        var score = ScriptableObject.CreateInstance<IntVariable>();
        var go = new GameObject("Score");
        go.SetActive(false);
        Set(go.AddComponent<ScoreUI>(), "score", score);
        go.SetActive(true);
        var label = go.GetComponent<TextMeshProUGUI>();
        Host.Frame();
        // A score of 0 hides the label.
        Assert.False(label.enabled);

        score.Value = 12;
        Host.Frame();
        Assert.True(label.enabled);
        Assert.Equal("12", label.text);
        // Each glyph has four vertex colours. Hue is digit/10 at saturation 0.95, and the first
        // and last vertex are at half brightness, so the 1 uses hue 0.1 and the 2 uses hue 0.2.
        var colors = label.textInfo.meshInfo[0].colors32;
        Color32 Glyph(int digit, float mul)
        {
            var c = Color.HSVToRGB(digit / 10f, 0.95f, 1f);
            return new Color(c.r * mul, c.g * mul, c.b * mul, c.a);
        }
        Assert.Equal(new[] { Glyph(1, 0.5f), Glyph(1, 1f), Glyph(1, 1f), Glyph(1, 0.5f), Glyph(2, 0.5f), Glyph(2, 1f), Glyph(2, 1f), Glyph(2, 0.5f) }, colors);
        // A change starts a scale bounce that is back to exactly 1 within 0.3 s.
        Assert.NotEqual(Vector3.one, go.transform.localScale);
        Host.Run(0.3f);
        Assert.Equal(Vector3.one, go.transform.localScale);
    }

    [Fact]
    public void D8_BobMovesInWholeFramesAndStopsAtRest()
    {
        Host.Reset();
        var go = new GameObject("Bob");
        go.transform.localPosition = Vector3.up;
        var bob = go.AddComponent<BobAnimation>();
        // The bob advances in whole steps of 1/12 s. At k = 3, 0.105 s gives floor(1.26) = 1 step,
        // so y = 1 + 0.12·sin(2π/2.2 · 1/12).
        for (int k = 1; k <= 30; k++)
        {
            Host.Frame(0.035f);
            int frames = Mathf.FloorToInt(k * 0.035f * 12f);
            Assert.Equal(1f + 0.12f * Mathf.Sin(2f * Mathf.PI / 2.2f * frames / 12f), go.transform.localPosition.y, 4);
        }
        // After StopBobbing the object must return to its start height of 1 within half a second.
        bob.StopBobbing();
        Host.Run(0.5f);
        Assert.Equal(1f, go.transform.localPosition.y);
    }

    [Fact]
    public void D9_StreamsAreReproducibleIndependentAndReseeded()
    {
        Host.Reset();
        var a = new GameObject("A").AddComponent<MultiStreamRandomHost>();
        var b = new GameObject("B").AddComponent<MultiStreamRandomHost>();
        float[] Draw(MultiStreamRandomHost.RngStream r) => Enumerable.Range(0, 5).Select(_ => r.Range(0f, 1f)).ToArray();
        a.Reset(42);
        b.Reset(42);
        // Under a shared seed, each salt gives its own sequence. B's stream 9 must match a9 even
        // though a5 was drawn ten times first, and B's stream 5 must start as a5 did.
        var a5 = a.RequestStream(5);
        var a9 = a.RequestStream(9);
        var first = Draw(a5);
        Draw(a5);
        var nine = Draw(b.RequestStream(9));
        Assert.Equal(nine, Draw(a9));
        Assert.Equal(first, Draw(b.RequestStream(5)));
        Assert.NotEqual(first, nine);
        // Reset rewinds streams already handed out: a5 replays its first draws after Reset(42) and
        // differs after Reset(43).
        a.Reset(42);
        Assert.Equal(first, Draw(a5));
        a.Reset(43);
        Assert.NotEqual(first, Draw(a5));
        // An unsalted slot and a salt equal to its index are still two streams.
        var c = new GameObject("C").AddComponent<MultiStreamRandomHost>();
        Assert.NotEqual(Draw(c.RequestStream()), Draw(c.RequestStream(0)));
    }
}
