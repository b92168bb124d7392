// Stand-in for UnityEngine.ParticleSystem: no particles; it plays and stops (with its child systems,
// as Unity does), a non-looping one stopping after its duration and lifetime, and its main module
// is plain data.

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;
        float elapsed;
        bool loopOn = true;
        bool playOnAwakeOn = true;
        float durationSeconds = 5f;
        float lifetime = 5f;
        MinMaxGradient startColorValue = new MinMaxGradient(Color.white);

        public bool isPlaying { get { return playing; } }
        public MainModule main { get { return new MainModule(this); } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { if (!ps.playing) ps.elapsed = 0f; ps.playing = true; }
        }
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false;
        }
        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        void OnEnable() { if (playOnAwakeOn) Play(false); }
        void OnDisable() { playing = false; }
        void Update()
        {
            if (!playing) return;
            elapsed += Time.deltaTime;
            if (!loopOn && elapsed >= durationSeconds + lifetime) playing = false;
        }

        /// <summary>The main module: a view on its system's settings, as in Unity (setting a copy's value sets the system's).</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get { return system.startColorValue; } set { system.startColorValue = value; } }
            public bool playOnAwake { get { return system.playOnAwakeOn; } set { system.playOnAwakeOn = value; } }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }
}
