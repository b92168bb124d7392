// Stand-in for UnityEngine's audio types (AudioClip, AudioSource, AudioListener): nothing is heard;
// a source plays its clip for the clip's length of game time (looping if asked), as the game's
// timing code expects.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples;
        public int channels = 1;
        public int frequency = 44100;

        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>A clip of lengthSamples samples at frequency Hz (the host's part makes placeholder clips with it).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        bool playing;
        float position;
        int playFrame = -1;

        public bool isPlaying { get { return playing; } }
        public float time
        {
            get { return position; }
            set { position = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
        }

        public void Play()
        {
            if (clip == null) return;
            position = 0f;
            playing = true;
            playFrame = Time.frameCount;
        }
        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }

        void Update()
        {
            float step = Time.deltaTime * Mathf.Abs(pitch);
            if (!playing || playFrame == Time.frameCount) return;
            if (clip == null) { Stop(); return; }
            position += step;
            if (position < clip.length) return;
            if (loop && clip.length > 0f) position %= clip.length;
            else { playing = false; position = 0f; }
        }
    }
}
