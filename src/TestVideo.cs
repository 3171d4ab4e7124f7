/*
 * Plays the assigned video whenever enabled, in edit mode too.
 */
using UnityEngine;
using UnityEngine.Video;

[ExecuteInEditMode]
public class TestVideo : MonoBehaviour
{

    public VideoPlayer video;
    void OnEnable()
    {
        video.Play();
    }
}
