// Stand-in for Unity's audio module (UnityEngine.AudioSource, AudioClip, UnityEngine.Audio.AudioMixer):
// nothing is heard; the components and assets keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A sound asset. Art is not shipped: a clip is a blank placeholder with a name.</summary>
    public class AudioClip : Object
    {
        /// <summary>Length in seconds: a blank placeholder holds no sound, so 0.</summary>
        public float length => 0f;
    }

    /// <summary>The listener's master volume, kept (1 again after FrameDriver.Reset).</summary>
    public class AudioListener : Behaviour
    {
        private static float s_volume = 1f;

        static AudioListener()
        {
            FrameDriver.Resetting += () => s_volume = 1f;
        }

        public static float volume
        {
            get => s_volume;
            set => s_volume = value;
        }
    }

    /// <summary>Plays a clip: Play marks it playing (when it holds a clip), Stop ends it.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private bool _loop;
        private float _time;
        private bool _isPlaying;

        public AudioClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        public bool loop
        {
            get => _loop;
            set => _loop = value;
        }

        /// <summary>Playback position in seconds (only kept: no sound is decoded).</summary>
        public float time
        {
            get => _time;
            set => _time = value;
        }

        public bool isPlaying => _isPlaying && _clip != null;

        public void Play()
        {
            _time = 0f;
            _isPlaying = _clip != null;
        }

        public void Stop()
        {
            _isPlaying = false;
            _time = 0f;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset whose exposed parameters keep the values set on them, by name.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }
}
