// Stand-ins for UnityEngine.AudioClip and AudioSource. Nothing is heard: Play marks the source as
// playing and tells whoever listens to Played. A source set to play on awake plays when made, as a
// copy made by Instantiate is.
using System;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool playOnAwake;

        public static event Action<AudioSource> Played;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Played?.Invoke(this);
        }

        public void Stop() => isPlaying = false;

        private void Awake()
        {
            isPlaying = false;
            if (playOnAwake) Play();
        }
    }
}
