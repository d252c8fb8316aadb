// Stand-in for the Unity engine (UnityEngine), which can't run here: animation, sound, particles and
// text only keep their state, for the start to show; nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public readonly HashSet<string> triggers = new HashSet<string>();
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>The names of the clips played once, for the start to show and clear.</summary>
        public readonly List<string> played = new List<string>();

        public bool isPlaying { get; private set; }
        bool paused;

        public void Play() => (isPlaying, paused) = (true, false);
        public void Stop() => (isPlaying, paused) = (false, false);
        public void Pause() => (isPlaying, paused) = (false, paused || isPlaying);
        /// <summary>Plays again only what Pause stopped.</summary>
        public void UnPause() => (isPlaying, paused) = (isPlaying || paused, false);
        public void PlayOneShot(AudioClip clip) => played.Add(clip.name);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        /// <summary>Nothing is drawn, so there are no particles to clear.</summary>
        public void Clear() { }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
    }
}
