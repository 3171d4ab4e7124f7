/*
 * Tests a story controller that is driven by clicks and by commands from Yarn dialogue, and a
 * presenter selector that routes dialogue by node tags. Build wires every controller field to a
 * fresh scene object and to a DialogueRunner loaded from Story.yarn. It then runs one frame, so
 * the components start before the test acts. Each test starts a node or clicks, advances time, and
 * checks positions, audio volumes and UI colours at chosen moments. The timing windows follow the
 * controller's durations, except where a test shortens them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;

public class StoryTests
{
    // The story scene: camera, clickable area, Joseph and Mary, music, curtain, fadeout, cherry tree
    // and cherries, angel, and a DialogueRunner with Story.yarn that does not start by itself.
    static _20260101Controller Build()
    {
        Host.Reset();
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.orthographic = true;
        cam.transform.position = new Vector3(0f, 0f, -10f);
        var c = new GameObject("Controller").AddComponent<_20260101Controller>();
        c.camera = cam;
        c.clickableArea = new GameObject("Area").AddComponent<RectTransform>();
        // The area is 16 × 8 and centred at the origin, so clicks count only within x ±8 and y ±4;
        // (6, 4.5) falls outside.
        c.clickableArea.sizeDelta = new Vector2(16f, 8f);
        c.joseph = At("Joseph", -4f, 0f);
        c.mary = At("Mary", -5f, 0f);
        c.mary.gameObject.AddComponent<SpriteRenderer>();
        c.loneDonkeySprite = new Sprite();
        c.music = Source("Music");
        c.angelMusic = Source("AngelMusic");
        c.curtain = new GameObject("Curtain").AddComponent<RectTransform>();
        c.fadeout = new GameObject("Fadeout").AddComponent<Image>();
        c.fadeout.color = new Color(0f, 0f, 0f, 0f);
        c.cherryTree = At("CherryTree", 3f, 1f);
        // Cherries, angel and the picking object start inactive; the sequences switch them on.
        c.cherries = At("Cherries", 3f, 2f, false);
        c.cherriesDestinationPos = At("CherriesDest", 3f, -2f);
        c.angel = At("Angel", 0f, 3f, false);
        c.angelStartPos = At("AngelStart", -8f, 4f);
        c.maryPickingObj = At("MaryPicking", 0f, 0f, false).gameObject;
        c.dialogueRunner = new GameObject("Dialogue").AddComponent<DialogueRunner>();
        c.dialogueRunner.yarnProject = YarnProject.FromFiles("Dialogue/Story.yarn");
        c.dialogueRunner.startAutomatically = false;
        Host.Frame();
        return c;
    }

    static Transform At(string name, float x, float y, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, 0f);
        go.SetActive(active);
        return go.transform;
    }

    static AudioSource Source(string name)
    {
        var s = new GameObject(name).AddComponent<AudioSource>();
        // 44100 × 600 samples at 44100 Hz make ten-minute clips, so playback never ends on its own
        // during a test.
        s.clip = AudioClip.Create(name, 44100 * 600, 1, 44100, false);
        return s;
    }

    static void Click(float x, float y)
    {
        // Press and release fall on separate frames, at the given world point converted through
        // the main camera.
        Host.MousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
        Host.Mouse(0, true);
        Host.Frame();
        Host.Mouse(0, false);
        Host.Frame();
    }

    static float Tilt(Transform t)
    {
        // Maps the Euler angle z from 0–360 to −180–180 and rounds it, so 355° reads as −5.
        float z = t.localRotation.eulerAngles.z;
        return Mathf.Round(z > 180f ? z - 360f : z);
    }

    [Fact]
    public void B1_ClickWalksJosephAndMaryFollows()
    {
        var c = Build();
        // Neither click moves anyone: one target lies to Joseph's left and the other is outside
        // the area.
        Click(-6f, 0f);   // left of Joseph
        Click(6f, 4.5f);  // right, but outside the area
        Host.Run(1f);
        Assert.Equal(new Vector3(-4f, 0f, 0f), c.joseph.position);
        Assert.Equal(new Vector3(-5f, 0f, 0f), c.mary.position);

        Click(2f, 1f);
        Assert.Equal(new Vector3(-5f, 0f, 0f), c.mary.position); // maryDelay not yet over
        var from = c.joseph.position;
        var tilts = new HashSet<float>();
        for (int i = 0; i < 30; i++) { Host.Frame(); tilts.Add(Tilt(c.joseph)); }
        Assert.InRange(Vector3.Distance(from, c.joseph.position), 2.4f, 2.6f); // 0.5 s at 5 units/s
        // Rounded, the walking wobble only ever reads +5° or −5°.
        Assert.Equal(new HashSet<float> { 5f, -5f }, tilts);
        Host.Run(1.5f);
        // Joseph ends on the clicked point, and his tilt goes back to 0 when he stops.
        Assert.True(Vector3.Distance(c.joseph.position, new Vector3(2f, 1f, 0f)) < 1e-3f);
        Assert.Equal(0f, Tilt(c.joseph));
        // Mary stops at x = 1.5, half a unit short of Joseph's x.
        Assert.Equal(1.5f, c.mary.position.x, 3);
        Assert.InRange(c.mary.position.y, 0.5f, 1.5f);

        // Dialogue stops both walkers and makes clicks do nothing.
        Click(7f, 2f);
        Host.Run(0.2f);
        c.dialogueRunner.StartDialogue("Start");
        Host.Frame();
        var (j, m) = (c.joseph.position, c.mary.position);
        Click(7f, -2f);
        Host.Run(1f);
        Assert.True(c.dialogueRunner.IsDialogueRunning);
        Assert.Equal(j, c.joseph.position);
        Assert.Equal(m, c.mary.position);
        Assert.Equal(0f, Tilt(c.joseph));
    }

    [Fact]
    public void B2_AfterIntroRaisesCurtainThenMusic()
    {
        var c = Build();
        c.dialogueRunner.StartDialogue("Start");
        Host.Run(1f);
        // The curtain rises about 100 units/s: near 100 after 1 s and held at 200 by 2.1 s.
        Assert.InRange(c.curtain.localPosition.y, 90f, 110f);
        Host.Run(1.1f);
        Assert.Equal(200f, c.curtain.localPosition.y);
        // Music starts after the curtain, between 2.9 s and 3.2 s after the node starts.
        Assert.False(c.music.isPlaying);
        Host.Run(0.8f);
        Assert.False(c.music.isPlaying);
        Host.Run(0.3f);
        Assert.True(c.music.isPlaying);
    }

    [Fact]
    public void B3_CherryTreeSequence()
    {
        var c = Build();
        var rest = c.cherryTree.localPosition;
        c.dialogueRunner.StartDialogue("CherryTree");
        var sides = new HashSet<float>();
        // The tree's x offset is recorded in hundredths each frame; every value is exactly ±0.03,
        // so it never rests during these frames.
        for (int i = 0; i < 150; i++) { Host.Frame(); sides.Add(Mathf.Round((c.cherryTree.localPosition.x - rest.x) * 100f)); }
        Assert.Superset(new HashSet<float> { 3f, -3f }, sides);
        Assert.False(c.cherries.gameObject.activeSelf);
        Host.Run(1f);
        Assert.Equal(rest, c.cherryTree.localPosition);
        Assert.True(c.cherries.gameObject.activeSelf);
        Host.Run(0.7f);
        // The cherries reach their destination within 0.7 s of appearing, while Mary's sprite is
        // still unset.
        Assert.True(Vector3.Distance(c.cherries.position, c.cherriesDestinationPos.position) < 1e-3f);
        Assert.Null(c.mary.GetComponent<SpriteRenderer>().sprite);
        Host.Run(0.4f);
        Assert.Same(c.loneDonkeySprite, c.mary.GetComponent<SpriteRenderer>().sprite);
        Assert.True(c.maryPickingObj.activeSelf);
        Assert.False(c.dialogueRunner.IsDialogueRunning);

        // Mary stays while Joseph walks; node "Joseph" starts josephRemorseDuration after.
        var mary = c.mary.position;
        // Node "Joseph" is not running 2.7 s after this click and is the current node by 3.1 s.
        Click(2f, 0f);
        Host.Run(1f);
        Assert.True(c.joseph.position.x > -4f);
        Assert.Equal(mary, c.mary.position);
        Host.Run(1.7f);
        Assert.False(c.dialogueRunner.IsDialogueRunning);
        Host.Run(0.4f);
        Assert.Equal("Joseph", c.dialogueRunner.Dialogue.CurrentNode);
    }

    [Fact]
    public void B4_AngelSequence()
    {
        var c = Build();
        c.music.Play();
        c.dialogueRunner.StartDialogue("Joseph");
        Host.Run(1f);
        // About half volume at 1 s fits a fade of about 2 s, finished by 2.1 s.
        Assert.InRange(c.music.volume, 0.45f, 0.55f);
        Assert.False(c.angelMusic.isPlaying);
        Host.Run(1.1f);
        Assert.Equal(0f, c.music.volume);
        Assert.True(c.angelMusic.isPlaying);
        Assert.True(c.angel.gameObject.activeSelf);
        Assert.True(Vector3.Distance(c.angel.position, new Vector3(-8f, 4f, 0f)) < 0.2f);
        Host.Run(2.5f);
        // About 2.5 s into the flight the angel is midway between (-8, 4) and (0, 3), at (-4,
        // 3.5); it lands exactly on its scene position by 5.1 s.
        Assert.True(Vector3.Distance(c.angel.position, new Vector3(-4f, 3.5f, 0f)) < 0.2f);
        Host.Run(2.6f);
        Assert.Equal(new Vector3(0f, 3f, 0f), c.angel.position);
    }

    [Fact]
    public void B5_EndSequenceFadesOutAndReturnsAtOnce()
    {
        var c = Build();
        // Shortened so node "Joseph" finishes in about a second, after which the fade runs over 4
        // s.
        c.angelCrossfadeDuration = c.angelDuration = 0.5f;
        c.fadeDuration = 4f;
        c.dialogueRunner.StartDialogue("Joseph");
        while (c.dialogueRunner.IsDialogueRunning) Host.Frame();
        // The dialogue has already ended while the fade is still at zero, so the end does not wait
        // for the fade.
        Assert.InRange(Time.time, 1f, 1.2f);
        Assert.InRange(c.fadeout.color.a, 0f, 0.001f);
        Host.Run(2f);
        Assert.InRange(c.fadeout.color.a, 0.05f, 0.08f); // InQuart at half way: 1/16
        Host.Run(2.1f);
        Assert.Equal(1f, c.fadeout.color.a);
    }

    /// <summary>
    /// Records each callback in seen and finishes at once, always choosing the first option.
    /// </summary>
    class Recorder : DialoguePresenterBase
    {
        public readonly List<string> seen = new List<string>();
        public override YarnTask OnDialogueStartedAsync() { seen.Add("start"); return YarnTask.CompletedTask; }
        public override YarnTask OnDialogueCompleteAsync() { seen.Add("complete"); return YarnTask.CompletedTask; }
        public override YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token)
        {
            seen.Add(line.RawText);
            return YarnTask.CompletedTask;
        }
        public override YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] options, CancellationToken token)
        {
            seen.Add(string.Join("|", options.Select(o => o.Line.RawText)));
            return Task.FromResult(options[0]);
        }
    }

    [Fact]
    public void B6_SelectorRoutesByNodeTags()
    {
        Host.Reset();
        var runner = new GameObject("Runner").AddComponent<DialogueRunner>();
        runner.startAutomatically = false;
        // The jump sits outside the option group, so after "B: chosen" the dialogue goes on to
        // Tagged, whose "narrator" tag selects the alternate presenter.
        runner.yarnProject = YarnProject.FromText(
            "title: Plain\n---\nA: one\n-> yes\n    B: chosen\n-> no\n<<jump Tagged>>\n===\n" +
            "title: Tagged\ntags: calm narrator\n---\nC: two\n-> x\n-> y\n===\n");
        var selector = new GameObject("Selector").AddComponent<DialoguePresenterSelector>();
        var plain = new GameObject("Default").AddComponent<Recorder>();
        var tagged = new GameObject("Narrator").AddComponent<Recorder>();
        selector.defaultPresenter = plain;
        selector.dialogueRunner = runner;
        selector.alternatePresenters = new List<DialoguePresenterSelector.PresenterOption>
        {
            new DialoguePresenterSelector.PresenterOption { requiredTag = "narrator", presenter = tagged }
        };
        runner.dialoguePresenters.Add(selector);
        Host.Frame();
        runner.StartDialogue("Plain");
        Host.Run(0.2f);
        // Both presenters see start and complete, and each sees only the lines and options of its
        // own node.
        Assert.Equal(new[] { "start", "A: one", "yes|no", "B: chosen", "complete" }, plain.seen);
        Assert.Equal(new[] { "start", "C: two", "x|y", "complete" }, tagged.seen);

        // No presenter for the untagged node: warned, and the dialogue goes on to the tagged one.
        selector.defaultPresenter = null;
        runner.StartDialogue("Plain");
        Host.Run(0.2f);
        Assert.Equal(2, Host.Logs.Count(l => l.StartsWith("Warning: DialoguePresenterSelector: No valid presenter")));
        // From 4 to 8: the second run adds the same four entries to the tagged presenter.
        Assert.Equal(8, tagged.seen.Count);
        Assert.False(runner.IsDialogueRunning);
    }
}
