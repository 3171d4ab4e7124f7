// The host's part that Unity's editor and player would play: loading a scene (built in code), running
// frames and feeding input. Used by the example and the tests only, never by src/.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Host
    {
        internal static readonly List<string> logs = new List<string>();
        internal static readonly List<Action> scenes = new List<Action>();
        internal static int activeScene;
        static int? sceneToLoad;

        public static IReadOnlyList<string> Logs => logs;
        public static bool Playing { get; set; } = true;
        public static string DataPath { get; set; } = FindDataPath();

        static string FindDataPath()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "src", "Program.csproj"))) return Path.Combine(d.FullName, "src");
            return Path.Combine(Directory.GetCurrentDirectory(), "src");
        }

        // Empties the scene as an unload does and puts time, input, screen, logs and every stand-in's
        // static state back.
        public static void Reset()
        {
            DestroyScene();
            Engine.Reset();
            Time.Reset();
            UnityEngine.Input.Reset();
            UnityEngine.Random.Reset();
            Application.Reset();
            Physics.Reset();
            Screen(1920, 1080);
            logs.Clear();
            scenes.Clear();
            activeScene = 0;
            sceneToLoad = null;
            Playing = true;
            DataPath = FindDataPath();
            RenderSettings.Reset();
            Gizmos.Reset();
            RenderTexture.active = null;
            DG.Tweening.DOTween.ResetStandIn();
            UnityEngine.EventSystems.UiStandIn.Reset();
            Yarn.Unity.YarnStandIn.Reset();
        }

        public static void Frame(float dt = 1f / 60f) => Engine.Frame(dt);

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int n = Mathf.Max(1, Mathf.RoundToInt(seconds / dt));
            for (int i = 0; i < n; i++) Frame(dt);
        }

        // A GameObject that is an asset: no messages, not found by Find*; Instantiate clones it.
        public static GameObject Prefab(string name) => new GameObject(name, true);

        public static Vector3 MousePosition
        {
            get => UnityEngine.Input.mousePosition;
            set => UnityEngine.Input.mousePosition = value;
        }
        public static void Mouse(int button, bool down) => UnityEngine.Input.pending.Add((UnityEngine.Input.M(button), down));
        public static void Key(KeyCode key, bool down) => UnityEngine.Input.pending.Add((UnityEngine.Input.K(key), down));
        public static void Axis(string name, float value) => UnityEngine.Input.axes[name] = value;
        public static void Button(string name, bool down) => UnityEngine.Input.pending.Add((UnityEngine.Input.B(name), down));

        public static void Validate(Object target) => Engine.Invoke(target, "OnValidate", true);

        public static void DrawGizmos()
        {
            foreach (var b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                if (b.enabled) Engine.Send(b, "OnDrawGizmos");
        }

        public static void Quit()
        {
            foreach (var b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                Engine.Send(b, "OnApplicationQuit");
        }

        public static void Screen(int width, int height)
        {
            UnityEngine.Screen.width = width;
            UnityEngine.Screen.height = height;
        }

        // The build list; SceneManager.LoadScene(i) rebuilds scene i at the end of the frame.
        public static void AddScene(Action build) => scenes.Add(build);

        internal static void RequestLoad(int index) => sceneToLoad = index;

        // The scene's objects go as Unity's do when a scene unloads: OnDisable, then OnDestroy.
        static void DestroyScene()
        {
            foreach (var go in new List<GameObject>(Engine.SceneObjects(true)))
                if (go.transform.parent == null) Object.DestroyImmediate(go);
        }

        internal static void AfterFrame()
        {
            if (sceneToLoad is int i)
            {
                sceneToLoad = null;
                DestroyScene();
                activeScene = i;
                scenes[i]();
            }
        }
    }
}
