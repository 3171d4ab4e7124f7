/*
 * Prepares a video from StreamingAssets by name and plays it once when ready. Prepare, from Start
 * or from outside through Preparable, runs only once: it detaches the object to the scene root,
 * hides its renderer and starts preparing. Update then reattaches it and restores the renderer
 * once preparation is done and the old parent is active. Update also plays once when playOnAwake
 * is set, and prepares again if a finished player loses its prepared state.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

[RequireComponent(typeof(UnityEngine.Video.VideoPlayer))]
public class VideoManager : Preparable
{
    VideoPlayer vp;
    public bool playOnAwake = true;
    public string videoName;

    /// <summary>
    /// These three mirror player state for display in the Inspector.
    /// </summary>
    [Readonly, SerializeField] bool alreadyPlayed;
    [Readonly, SerializeField] bool isPrepared;
    [Readonly, SerializeField] bool isPlaying;
    bool _didResetParent;
    Transform _originalParent;

    bool _beganPrepare;
    bool _didFinishPrepare;
    bool _prevEnabled;

    void Start()
    {
        vp = GetComponent<VideoPlayer>();

        if (!_beganPrepare)
        {
            Prepare(() => { });
        }
    }

    void Update()
    {
        isPrepared = vp.isPrepared;
        isPlaying = vp.isPlaying;

        // Waits until the original parent is active in the hierarchy, then reattaches once; a
        // video that sat at the scene root goes back there at once.
        if (vp.isPrepared && !_didResetParent && (_originalParent == null || _originalParent.gameObject.activeInHierarchy))
        {
            transform.parent = _originalParent;
            var renderer = GetComponent<Renderer>();
            if (renderer)
            {
                renderer.enabled = _prevEnabled;
            }
            _didResetParent = true;
        }

        if (playOnAwake)
        {
            if (vp.isPrepared && !vp.isPlaying && !alreadyPlayed)
            {
                vp.Play();
                alreadyPlayed = true;
            }
        }

        if (_didFinishPrepare && !vp.isPrepared)
        {
            Debug.LogWarning(name + " had to do an unexpected Prepare()");
            vp.Prepare();
        }
    }

    public override void Prepare(Action onPrepareComplete)
    {
        if (_beganPrepare)
        {
            return;
        }
        _beganPrepare = true;
        Debug.Log(name + ".Prepare()");

        // Fetched here too because Prepare can run before Start has set vp.
        vp = GetComponent<VideoPlayer>();
        _originalParent = transform.parent;

        vp.prepareCompleted += (vp) =>
        {
            AfterPrepare(onPrepareComplete);
        };

        transform.parent = null;
        var renderer = GetComponent<Renderer>();
        if (renderer)
        {
            _prevEnabled = renderer.enabled;
            renderer.enabled = false;
        }
        // The player must not start by itself; Update decides when to play.
        vp.playOnAwake = false;
        vp.url = Path.Combine(Application.streamingAssetsPath, videoName);
        vp.Prepare();
    }

    void AfterPrepare(Action onPrepareComplete)
    {
        onPrepareComplete();
        // Set after the callback, so the re-prepare check in Update only starts after the first
        // completion.
        _didFinishPrepare = true;
    }
}
