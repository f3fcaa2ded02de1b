// Stand-in for the Unity engine's audio: AudioClip, AudioSource, AudioRolloffMode. No sound device; playing is state.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_clip;
        private bool m_playing;
        private bool m_paused;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool playOnAwake { get; set; } = true;

        // A different clip stops what plays.
        public AudioClip clip
        {
            get { return m_clip; }
            set
            {
                if (!ReferenceEquals(m_clip, value))
                    Stop();
                m_clip = value;
            }
        }

        /// <summary>
        /// A clip never ends here: isPlaying stays true until Stop, Pause or another clip, while in
        /// Unity it turns false when a non-looping clip finishes.
        /// </summary>
        public bool isPlaying { get { return m_playing && !m_paused; } }

        public void Play()
        {
            m_playing = m_clip != null;
            m_paused = false;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }

        public void Pause() { m_paused = m_playing; }

        public void UnPause() { m_paused = false; }
    }
}
