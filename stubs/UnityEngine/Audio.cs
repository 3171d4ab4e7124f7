// Stand-in for Unity's audio, plain (no sound device): an AudioClip has a length (from a WAV header
// when loaded through Resources), an AudioSource plays for clip length / |pitch| of game time and keeps
// its settings; PlayClipAtPoint makes a temporary object destroyed after the clip. Also the
// ParticleSystem settings Match-3 reads (no particles are simulated).
using System;
using System.IO;

namespace UnityEngine.Audio
{
    public class AudioResource : Object { }
}

namespace UnityEngine
{
    using UnityEngine.Audio;

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : AudioResource
    {
        public float length { get; internal set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioResource resource;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public bool mute, loop, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        float playStartedAt = -1f;
        float playLength;

        public AudioClip clip { get => resource as AudioClip; set => resource = value; }
        /// <summary>
        /// isPlaying follows game time only, so disabling the source leaves it true here, whereas
        /// Unity stops a source that is disabled.
        /// </summary>
        public bool isPlaying => playStartedAt >= 0f && (loop || Time.time - playStartedAt < playLength);

        void Awake() { if (playOnAwake && resource != null && Application.isPlaying) Play(); }

        public void Play()
        {
            playStartedAt = Time.time;
            float len = clip != null ? clip.length : 0f;
            playLength = len / Mathf.Max(0.0001f, Mathf.Abs(pitch));
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.spatialBlend = 1f;
            s.Play();
            Object.Destroy(go, clip.length);
        }
    }

    public static class Resources
    {
        // Reads Resources/<path>.wav under the data path; the clip's length comes from its header.
        public static T Load<T>(string path) where T : Object
        {
            // Only AudioClip is loaded, and only from a .wav file; any other type gives null here,
            // unlike Unity, which loads any asset type found under a Resources folder.
            if (typeof(T) != typeof(AudioClip)) return null;
            var file = Path.Combine(StandIn.Host.DataPath, "Resources", path + ".wav");
            if (!File.Exists(file)) return null;
            return ReadWav(file, Path.GetFileName(path)) as T;
        }

        static AudioClip ReadWav(string file, string name)
        {
            var bytes = File.ReadAllBytes(file);
            int channels = 1, rate = 44100, bits = 16, dataSize = 0;
            for (int i = 12; i + 8 <= bytes.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, i, 4);
                int size = BitConverter.ToInt32(bytes, i + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(bytes, i + 10);
                    rate = BitConverter.ToInt32(bytes, i + 12);
                    bits = BitConverter.ToInt16(bytes, i + 22);
                }
                else if (id == "data") { dataSize = size; break; }
                i += 8 + size + (size & 1);
            }
            float length = (float)dataSize / (Math.Max(1, channels) * Math.Max(1, bits / 8) * Math.Max(1, rate));
            return new AudioClip { name = name, length = length };
        }
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax;
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = 0f; constantMax = 0f; }
            public MinMaxCurve(float min, float max) { constant = 0f; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // A view onto the system's settings, as the real module is.
        public struct MainModule
        {
            internal ParticleSystem system;
            public float duration { get => system.duration; set => system.duration = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
        }

        public float duration = 5f;
        public MinMaxCurve startLifetime = new MinMaxCurve(5f);
        public bool loop;
        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule { system = this };
        /// <summary>
        /// isPlaying stays true until Stop, even when loop is false, whereas Unity's turns false
        /// once a system finishes; child systems are not played, unlike Unity's Play, which plays
        /// them by default.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
