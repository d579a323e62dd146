// A plain stand-in for the Unity engine's sound, animation and TextMeshPro text: a sound that
// plays is written to standard output, an Animator keeps its bools, a text its string.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Component
    {
        float level = 1;
        public bool isPlaying;

        // Kept within 0..1, as Unity does.
        public float volume
        {
            get { return level; }
            set { level = Math.Clamp(value, 0f, 1f); }
        }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine("sound: " + gameObject.name + " at volume " + volume.ToString("0.00"));
        }
    }

    public class Animator : Component
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
