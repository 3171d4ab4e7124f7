using UnityEngine;
using Yarn.Unity;
using System.Collections.Generic;
using System.Threading;

public class DialoguePresenterSelector : DialoguePresenterBase
{
    [Tooltip("The presenter to use if no tags match.")]
    public DialoguePresenterBase defaultPresenter;

    // The structure for defining an alternate presenter and the tag required to use it.
    [System.Serializable]
    public struct PresenterOption
    {
        public string requiredTag;
        public DialoguePresenterBase presenter;
    }

    [Tooltip("List of alternate presenters to use based on tags.")]
    public List<PresenterOption> alternatePresenters;

    // The Dialogue Runner, used to check node tags.
    [Tooltip("Reference to the DialogueRunner to access Node tags.")]
    public DialogueRunner dialogueRunner;

    // Stores the presenter selected for the current line or options.
    private DialoguePresenterBase currentActivePresenter;

    void Start()
    {
    }

    /// <summary>
    /// Start events are passed to every presenter, because which one runs a line is only decided
    /// per line. Their returned tasks are not awaited.
    /// </summary>
    public override YarnTask OnDialogueStartedAsync()
    {
        // Propagate the event to all presenters so they can prepare UI if needed.
        foreach (var option in alternatePresenters)
        {
            if (option.presenter != null)
            {
                option.presenter.OnDialogueStartedAsync();
            }
        }
        if (defaultPresenter != null)
        {
            defaultPresenter.OnDialogueStartedAsync();
        }

        return YarnTask.CompletedTask;
    }

    public override YarnTask OnDialogueCompleteAsync()
    {
        // Propagate the event to all presenters.
        foreach (var option in alternatePresenters)
        {
            if (option.presenter != null)
            {
                option.presenter.OnDialogueCompleteAsync();
            }
        }
        if (defaultPresenter != null)
        {
            defaultPresenter.OnDialogueCompleteAsync();
        }

        return YarnTask.CompletedTask;
    }

    // The core logic for tag-based selection.
    private DialoguePresenterBase GetCurrentPresenter()
    {
        // Used when there is no runner, no current node, no tags header, or no tag matches.
        DialoguePresenterBase presenterToUse = defaultPresenter;

        if (dialogueRunner != null && !string.IsNullOrEmpty(dialogueRunner.Dialogue.CurrentNode))
        {

            // Get the header value 
            string tagsString = dialogueRunner.Dialogue.GetHeaderValue(dialogueRunner.Dialogue.CurrentNode, "tags");

            if (!string.IsNullOrEmpty(tagsString))
            {
                // Split on whitespace
                string[] tags = tagsString.Split();

                // Iterate through the prioritized list of alternate presenters
                foreach (var option in alternatePresenters)
                {
                    foreach (var tag in tags)
                    {
                        if (tag == option.requiredTag)
                        {
                            // Found a matching tag, use this presenter
                            return option.presenter;
                        }
                    }
                }
            }
        }

        // If no tags match, return the default presenter
        return presenterToUse;
    }

    // Implementation of the core presenter method
    public override YarnTask RunLineAsync(LocalizedLine dialogueLine, LineCancellationToken token)
    {
        // Chosen again for every line, so a jump to a node with different tags switches presenters
        // mid-dialogue.
        currentActivePresenter = GetCurrentPresenter();
        if (currentActivePresenter != null)
        {
            return currentActivePresenter.RunLineAsync(dialogueLine, token);
        }

        Debug.LogWarning("DialoguePresenterSelector: No valid presenter found for line.");
        return YarnTask.CompletedTask;
    }

    // Implementation of the core options method
    public override YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] dialogueOptions, System.Threading.CancellationToken cancellationToken)
    {
        currentActivePresenter = GetCurrentPresenter();
        if (currentActivePresenter != null)
        {
            return currentActivePresenter.RunOptionsAsync(dialogueOptions, cancellationToken);
        }

        Debug.LogWarning("DialoguePresenterSelector: No valid presenter found for options.");
        // Returns a default task instead of a completed one, so the awaited option result carries
        // no choice.
        return default(YarnTask<DialogueOption>);
    }
}
