/*
 * Keeps a GameObject active exactly while the video player's render mode is anything other than
 * API-only, checked every frame.
 */
using UnityEngine;

public class LinkToVideo : MonoBehaviour
{
    public UnityEngine.Video.VideoPlayer video;
    public GameObject obj;

    void Start()
    {
        
    }

    void Update()
    {
        var enabled = video.renderMode != UnityEngine.Video.VideoRenderMode.APIOnly;
        if (obj.activeSelf != enabled)
        {
            obj.SetActive(enabled);
        }
    }
}
