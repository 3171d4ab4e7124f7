// Stand-in for Unity's runtime statics: Time, Input (fed by StandIn.Host), Debug (logs kept in
// StandIn.Host.Logs), Application, Screen, yield instructions and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        static float s_DeltaTime, s_TimeScale = 1f, s_FixedDeltaTime = 0.02f;
        internal static float fixedAccumulator;
        public static float time { get; private set; }
        public static float deltaTime => Engine.inFixedUpdate ? s_FixedDeltaTime : s_DeltaTime;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Mathf.Max(0f, value); }
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value; }

        internal static void Reset()
        {
            s_DeltaTime = 0f; s_TimeScale = 1f; s_FixedDeltaTime = 0.02f; fixedAccumulator = 0f;
            time = realtimeSinceStartup = 0f;
            frameCount = 0;
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            // No cap applies here: Unity limits deltaTime by Time.maximumDeltaTime, while this
            // scales any dt in full and adds it. E.g. dt 1 at timeScale 0.5 gives deltaTime 0.5
            // and adds 0.5 to both time and the fixed accumulator.
            s_DeltaTime = dt * s_TimeScale;
            realtimeSinceStartup += dt;
            time += s_DeltaTime;
            fixedAccumulator += s_DeltaTime;
        }

    }

    // The keys the scripts name; inspector fields may hold any of the letters.
    public enum KeyCode
    {
        None = 0, Tab = 9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        RightShift = 303, LeftShift, RightControl, LeftControl
    }

    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        internal static readonly List<(string key, bool down)> pending = new List<(string, bool)>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; internal set; }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); pending.Clear(); axes.Clear();
            mousePosition = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            foreach (var (key, isDown) in pending)
            {
                if (isDown && held.Add(key)) down.Add(key);
                else if (!isDown && held.Remove(key)) up.Add(key);
            }
            pending.Clear();
        }

        internal static string K(KeyCode k) => "key:" + k;
        internal static string M(int b) => "mouse:" + b;
        internal static string B(string b) => "button:" + b;

        public static bool GetKey(KeyCode key) => held.Contains(K(key));
        public static bool GetKeyDown(KeyCode key) => down.Contains(K(key));
        public static bool GetMouseButton(int button) => held.Contains(M(button));
        public static bool GetMouseButtonDown(int button) => down.Contains(M(button));
        public static bool GetMouseButtonUp(int button) => up.Contains(M(button));
        public static bool GetButton(string name) => held.Contains(B(name));
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        /// <summary>
        /// Returns the same value as GetAxis; in Unity, GetAxis is smoothed by the axis'
        /// sensitivity and gravity, and GetAxisRaw is not.
        /// </summary>
        public static float GetAxisRaw(string name) => GetAxis(name);
    }


    public static class Debug
    {
        static void Write(string kind, object message)
        {
            string line = $"{kind}: {message}";
            StandIn.Host.logs.Add(line);
            Console.WriteLine(line);
        }
        public static void Log(object message) => Write("Log", message);
        /// <summary>
        /// The context object is dropped here; Unity links the message to it so the editor can
        /// highlight it.
        /// </summary>
        public static void Log(object message, Object context) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Error", exception);
        public static void LogException(Exception exception, Object context) => Write("Error", exception);
    }


    public static class Application
    {
        public static bool isPlaying => StandIn.Host.Playing;
        public static string streamingAssetsPath => System.IO.Path.Combine(StandIn.Host.DataPath, "StreamingAssets");
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => StandIn.Host.Quit();
        internal static void Reset() => targetFrameRate = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless set internally; Unity reports the size of the actual
        /// window.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }


    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        float m_Until = -1f;
        // The wait starts at the first check and ends waitTime unscaled seconds later.
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup + 1e-5f < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitUntil;
        internal int frame;
        internal bool done;
    }

    // ---- attributes the scripts carry (inspector hints; nothing reads them here) ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)] public abstract class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height = 8f) { } }
    public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, Inherited = true)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, Inherited = true)] public sealed class ExecuteAlways : Attribute { }

    // Read by AddComponent, which adds the required components first.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(params Type[] requiredComponents) { types = requiredComponents; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
