// Stand-in for UnityEngine.Video, a plain decoder: Prepare finishes on the next frame (when the url
// names an existing file or a clip is set, else an error is logged); while playing, time and frame
// advance at the clip's frame rate; setting frame seeks and raises seekCompleted on the next frame.
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object
    {
        public double frameRate = 30;
        public ulong frameCount;
        public double length => frameRate > 0 ? frameCount / frameRate : 0;
    }

    [RequireComponent(typeof(Transform))]
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public string url;
        public VideoClip clip;
        public bool playOnAwake = true;
        public bool isLooping;
        public VideoRenderMode renderMode = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture;
        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;

        bool preparing, seeking;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double frameRate => clip != null ? clip.frameRate : 30;
        public ulong frameCount => clip != null ? clip.frameCount : 0;
        public double length => clip != null ? clip.length : 0;
        public long frame
        {
            get => (long)System.Math.Floor(time * frameRate + 1e-6);
            set { time = value / frameRate; seeking = true; }
        }

        void Awake() { if (playOnAwake && Application.isPlaying) Play(); }

        public void Prepare() => preparing = true;
        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = true;
        }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; time = 0; }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                if (clip != null || (!string.IsNullOrEmpty(url) && File.Exists(url)))
                {
                    isPrepared = true;
                    prepareCompleted?.Invoke(this);
                }
                else Debug.LogError($"VideoPlayer cannot play url: {url}");
                return;
            }
            if (seeking) { seeking = false; seekCompleted?.Invoke(this); }
            if (isPlaying && isPrepared)
            {
                time += Time.deltaTime;
                // A clip of unknown length (a url without a clip) plays on until paused.
                if (length > 0 && time >= length)
                {
                    if (isLooping) time %= length;
                    else { time = length; isPlaying = false; }
                }
            }
        }
    }
}
