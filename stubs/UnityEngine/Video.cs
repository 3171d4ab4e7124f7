// Stand-in for UnityEngine.Video, a plain decoder: Prepare finishes on the next frame (when the url
// names an existing file or a clip is set, else an error is logged); while playing, time and frame
// advance at the clip's frame rate; setting frame seeks and raises seekCompleted on the next frame;
// a new url drops the preparation (and playback) of the old one. It also runs in edit mode, as the
// editor previews video for edit-mode scripts.
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoClip : Object
    {
        public double frameRate = 30;
        public ulong frameCount;
        public double length => frameRate > 0 ? frameCount / frameRate : 0;
    }

    [ExecuteAlways]
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [SerializeField] string m_Url;
        public string url
        {
            get => m_Url;
            set { if (m_Url == value) return; m_Url = value; isPrepared = isPlaying = false; }
        }
        public VideoClip clip;
        public bool playOnAwake = true;
        public VideoRenderMode renderMode = VideoRenderMode.MaterialOverride;
        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;

        bool preparing, seeking;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; private set; }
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
                if (length > 0 && time >= length) { time = length; isPlaying = false; }
            }
        }
    }
}
