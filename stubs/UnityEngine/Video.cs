// Stand-in for Unity's UnityEngine.Video, written for these scripts; not Unity's code.
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public string url;
        public RenderTexture targetTexture;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;
        public ushort controlledAudioTrackCount;
        int askedFrame = -1;
        AudioSource target;

        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }

        public void Prepare()
        {
            askedFrame = Time.frameCount;
        }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = isPrepared = false;
            askedFrame = -1;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { target = source; }
        public AudioSource GetTargetAudioSource(ushort trackIndex) { return target; }

        void Update()
        {
            if (askedFrame < 0 || askedFrame == Time.frameCount)
            {
                return;
            }
            askedFrame = -1;
            // Only a url naming an existing local file ever becomes prepared in this stub, and a
            // failure raises no event, unlike Unity.
            if (url != null && File.Exists(url.StartsWith("file://") ? url.Substring(7) : url))
            {
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
        }
    }
}
