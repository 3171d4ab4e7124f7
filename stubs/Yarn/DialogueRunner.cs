// Stand-in for Yarn Spinner for Unity (Yarn.Unity): DialogueRunner walks a node in one coroutine,
// awaiting presenters frame by frame; <<jump>>, <<wait>>, <<stop>>, [YarnCommand] static methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Yarn.Unity
{
    public class DialogueRunner : MonoBehaviour
    {
        public YarnProject yarnProject;
        public string startNode = "Start";
        public bool startAutomatically = true;
        public List<DialoguePresenterBase> dialoguePresenters = new List<DialoguePresenterBase>();

        Dialogue dialogue;
        string jumpTarget;
        bool stopping;
        CancellationTokenSource lineCts;

        public Dialogue Dialogue => dialogue ??= new Dialogue(this);
        public bool IsDialogueRunning { get; private set; }

        void Start()
        {
            if (startAutomatically) StartDialogue(startNode);
        }

        public void StartDialogue(string nodeName)
        {
            if (IsDialogueRunning || !Dialogue.NodeExists(nodeName))
            {
                Debug.LogError(IsDialogueRunning ? $"Can't start '{nodeName}': dialogue is running" : $"No Yarn node named '{nodeName}'");
                return;
            }
            IsDialogueRunning = true;
            stopping = false;
            if (StartCoroutine(Run(nodeName)) == null) Finish();
        }

        // Cancels the current line's NextContentToken.
        public void RequestNextLine() => lineCts?.Cancel();

        void Finish()
        {
            IsDialogueRunning = false;
            Dialogue.CurrentNode = null;
        }

        IEnumerator Run(string next)
        {
            yield return WaitAll(Each(p => p.OnDialogueStartedAsync()));
            while (next != null && !stopping)
            {
                if (!Dialogue.NodeExists(next)) { Debug.LogError($"<<jump>>: no Yarn node named '{next}'"); break; }
                Dialogue.CurrentNode = next;
                jumpTarget = null;
                yield return RunBlock(Dialogue.Node(next).Body);
                next = jumpTarget;
            }
            yield return WaitAll(Each(p => p.OnDialogueCompleteAsync()));
            Finish();
        }

        IEnumerator RunBlock(List<YarnStatement> block)
        {
            foreach (var s in block)
            {
                if (s.Line != null)
                {
                    var line = new LocalizedLine(s.Line);
                    lineCts = new CancellationTokenSource();
                    var token = new LineCancellationToken(lineCts.Token);
                    yield return WaitAll(Each(p => p.RunLineAsync(line, token)));
                    lineCts = null;
                }
                else if (s.Options != null)
                {
                    var options = s.Options.Select((o, i) => new DialogueOption { Line = new LocalizedLine(o.text), DialogueOptionID = i }).ToArray();
                    var cts = new CancellationTokenSource();
                    var tasks = new List<YarnTask<DialogueOption>>();
                    Each(p => { tasks.Add(p.RunOptionsAsync(options, cts.Token)); return default; });
                    // The first presenter (list order) giving an option wins; none: go on after the group.
                    while (tasks.Any(t => !t.IsCompleted) && !tasks.Any(t => t.IsCompleted && t.Result != null)) yield return null;
                    cts.Cancel();
                    int id = tasks.Where(t => t.IsCompleted && t.Result != null).Select(t => t.Result.DialogueOptionID).DefaultIfEmpty(-1).First();
                    if (id >= 0 && id < options.Length) yield return RunBlock(s.Options[id].body);
                }
                else
                {
                    yield return RunCommand(s.Command);
                }
                if (jumpTarget != null || stopping) yield break;
            }
        }

        /// <summary>
        /// Only jump, stop and wait are built in here; &lt;&lt;set&gt;&gt;, &lt;&lt;if&gt;&gt; and
        /// the other statements Yarn Spinner handles itself fall through to the command lookup and
        /// are logged as unknown commands.
        /// </summary>
        IEnumerator RunCommand(string[] words)
        {
            if (words.Length == 0) yield break;
            if (words[0] == "jump") jumpTarget = words.Length > 1 ? words[1] : null;
            else if (words[0] == "stop") stopping = true;
            else if (words[0] == "wait") yield return new WaitForSeconds(float.Parse(words[1], CultureInfo.InvariantCulture));
            else if (YarnStandIn.FindCommand(words[0]) is MethodInfo method)
            {
                object result = null;
                try { result = method.Invoke(null, YarnStandIn.Arguments(method, words)); }
                catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
                // Only an IEnumerator result is waited on; Yarn Spinner also waits when a command
                // returns a Coroutine, which this passes over.
                if (result is IEnumerator routine) yield return StartCoroutine(routine);
            }
            else Debug.LogError($"No Yarn command named '{words[0]}'");
        }

        List<YarnTask> Each(Func<DialoguePresenterBase, YarnTask> call)
        {
            var tasks = new List<YarnTask>();
            foreach (var p in dialoguePresenters.Where(p => p != null))
            {
                try { tasks.Add(call(p)); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return tasks;
        }

        static IEnumerator WaitAll(List<YarnTask> tasks)
        {
            while (tasks.Any(t => !t.IsCompleted)) yield return null;
            foreach (var t in tasks.Where(t => t.Task != null && t.Task.IsFaulted)) Debug.LogException(t.Task.Exception.InnerException);
        }
    }

    // Static state: the [YarnCommand] methods found in the loaded assemblies.
    internal static class YarnStandIn
    {
        static Dictionary<string, MethodInfo> commands;

        internal static void Reset() => commands = null;

        internal static MethodInfo FindCommand(string name)
        {
            if (commands == null || !commands.ContainsKey(name)) Scan();
            return commands.TryGetValue(name, out var m) ? m : null;
        }

        /// <summary>
        /// Only static methods are collected, whereas Yarn Spinner also binds [YarnCommand]
        /// instance methods and finds the target GameObject by the first argument.
        /// </summary>
        static void Scan()
        {
            commands = new Dictionary<string, MethodInfo>();
            var own = typeof(YarnCommandAttribute).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || (assembly != own && !assembly.GetReferencedAssemblies().Any(r => r.Name == own.GetName().Name))) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var m in types.Where(t => t != null).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                    if (m.GetCustomAttribute<YarnCommandAttribute>() is YarnCommandAttribute a) commands[a.Name ?? m.Name] = m;
            }
        }

        // words[0] is the command's name; the others are parsed by parameter type.
        internal static object[] Arguments(MethodInfo method, string[] words)
        {
            var ps = method.GetParameters();
            return ps.Select((p, i) =>
                i + 1 >= words.Length ? (p.HasDefaultValue ? p.DefaultValue : throw new ArgumentException($"<<{words[0]}>> needs '{p.Name}'"))
                : p.ParameterType == typeof(bool) ? bool.Parse(words[i + 1])
                : Convert.ChangeType(words[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
