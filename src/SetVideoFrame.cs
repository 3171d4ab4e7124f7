/*
 * Drives a video player from Inspector fields, in edit mode too: pause toggles playback, a changed
 * frame number seeks to that frame, and auto mode ties the video position to the looping game
 * clock. Each seek raises a flag that the player's seek-completed event clears.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetVideoFrame : MonoBehaviour
{
    public UnityEngine.Video.VideoPlayer video;
    public bool pause;
    public uint frame;
    public bool auto;

    public ulong frameCount { get => video.frameCount; }

    uint _prevFrame;
    bool _seeking;

    void Start()
    {
        video.seekCompleted += OnSeekCompleted;
        _seeking = false;
    }

    void Update()
    {
        if (video.isPlaying && pause)
        {
            Debug.Log("Pause");
            video.Pause();
        }
        if (!video.isPlaying && !pause)
        {
            Debug.Log("Play");
            video.Play();
        }
        
        if (video.isPrepared)
        {
            if (frame != _prevFrame)
            {
                SetFrame(frame);
                _prevFrame = frame;
                // Returning skips the auto seek this frame so it cannot override the requested
                // frame straight away.
                return;
            }

            // The next seek waits for the last one to complete.
            if (auto && !_seeking)
            {
                // Mathf.Repeat wraps the clock into the video length: at Time.time 12 with a 10 s
                // video this seeks to 2 s.
                SetTime(Mathf.Repeat(Time.time, (float)video.length));
            }
        }
    }

    void SetFrame(uint frame)
    {
        Debug.Log("SetFrame " + frame);
        video.frame = frame;
        _seeking = true;
    }

    void SetTime(float time)
    {
        // Maps seconds to a frame by proportion: 2.5 s into a 10 s, 300-frame video gives frame
        // 75.
        SetFrame((uint)(time / (float)video.length * video.frameCount));
    }

    void OnSeekCompleted(UnityEngine.Video.VideoPlayer vp)
    {
        _seeking = false;
    }
}
