// Stand-in for Unity's textures, sprites, fonts and audio (state only, nothing is drawn or heard), written for these scripts; not Unity's code.
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            // Only a PNG header is read, for width and height, and no pixels; JPG data, which
            // Unity decodes, returns false here.
            if (data == null || data.Length < 24 || Encoding.ASCII.GetString(data, 1, 3) != "PNG" || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
            {
                return false;
            }
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] b, int i)
        {
            return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is dropped; Unity's Sprite keeps it.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool playOnAwake = true;
        float end = -1f;

        public bool isPlaying { get { return isActiveAndEnabled && Time.time < end; } }

        public void Play()
        {
            end = clip == null ? -1f : Time.time + clip.length;
        }

        public void Stop()
        {
            end = -1f;
        }

        void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }
    }
}
