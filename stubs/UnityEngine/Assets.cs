// Stand-in for Unity's asset types (TextAsset, Texture, Texture2D, Sprite, Material, AudioClip) and AudioSource: blank objects that hold what the code sets.
namespace UnityEngine
{
    using System.Collections.Generic;
    using System.Text;

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
            width = 1;
            height = 1;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D();

        public Rect rect { get; private set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
        }

        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public Color color { get; set; } = Color.white;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // No sound is made, and isPlaying stays true until Stop. Unity clears it on its own
            // when a non-looping clip ends.
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// An empty body: Unity plays the clip once on this source, while here nothing happens.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
