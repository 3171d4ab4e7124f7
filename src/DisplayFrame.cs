/*
 * Shows the video's current time, to one decimal place, and its frame number on a UI text every
 * frame.
 */
using UnityEngine;

public class DisplayFrame : MonoBehaviour
{
    public UnityEngine.Video.VideoPlayer video;
    public Animation animation;
    public string stateName;
    public UnityEngine.UI.Text text;

    AnimationState _state;

    void Start()
    {
        _state = animation[stateName];
    }

    void Update()
    {
        text.text = $"{video.time:N1}\n{video.frame}";
    }
}
