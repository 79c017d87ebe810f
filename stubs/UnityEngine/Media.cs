// Stand-in for the Unity engine's rendering, lights and audio (UnityEngine.dll, AudioModule):
// Renderer, Material, Texture2D, Light, AudioSource, AudioClip and AudioListener. Nothing is drawn
// or heard; playing a sound writes a line with Debug.Log.
using System;

namespace UnityEngine
{
    public class Material : Object
    {
        private Color _color = Color.white;

        public Color color
        {
            get => _color;
            set
            {
                _color = value;
                // Unlike Unity, setting the colour also writes a line to the console.
                Debug.Log($"Material colour set to {value}.");
            }
        }
    }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public class Texture : Object { }

    /// <summary>Keeps no pixels: nothing is drawn.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Light : Behaviour { }

    public class AudioClip : Object
    {
        private float[] _data;

        public int samples => _data.Length;
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _data = new float[lengthSamples * channels], channels = channels, frequency = frequency };

        public bool SetData(float[] data, int offsetSamples)
        {
            if (offsetSamples < 0 || offsetSamples + data.Length > _data.Length) return false;
            Array.Copy(data, 0, _data, offsetSamples, data.Length);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying then stays true until Stop is called, even for a clip that is not looping,
            // whereas Unity clears it when such a clip ends.
            isPlaying = clip != null && isActiveAndEnabled;
            if (isPlaying) Debug.Log($"Audio: {clip.name} plays on {name}.");
        }

        public void Stop() => isPlaying = false;
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }
}
