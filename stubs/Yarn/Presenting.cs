// Stand-in for Yarn Spinner for Unity (Yarn.Unity): what presenters receive (LocalizedLine,
// LineCancellationToken, DialogueOption), the presenter base class and the YarnCommand attribute.
using System;
using System.Threading;
using UnityEngine;

namespace Yarn.Unity
{
    public class LocalizedLine
    {
        // The line as written, e.g. "Mary: Hello".
        public LocalizedLine(string rawText) { RawText = rawText; }

        public string RawText { get; }
    }

    public readonly struct LineCancellationToken
    {
        public LineCancellationToken(CancellationToken nextContentToken) { NextContentToken = nextContentToken; }
        // Cancelled by DialogueRunner.RequestNextLine.
        public CancellationToken NextContentToken { get; }
    }

    public class DialogueOption
    {
        public LocalizedLine Line;
        public int DialogueOptionID;
    }

    public abstract class DialoguePresenterBase : MonoBehaviour
    {
        public virtual YarnTask OnDialogueStartedAsync() => YarnTask.CompletedTask;
        public virtual YarnTask OnDialogueCompleteAsync() => YarnTask.CompletedTask;
        public abstract YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token);
        // A presenter that shows no options makes no choice.
        public virtual YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] options, CancellationToken cancellationToken) => default;
    }

    // Marks a static method as the command <<name args>> (the method's name when none is given).
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class YarnCommandAttribute : Attribute
    {
        public YarnCommandAttribute(string name = null) { Name = name; }
        public string Name { get; }
    }
}
