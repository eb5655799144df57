// Stand-in for the Unity engine: AudioClip, a buffer of interleaved PCM samples (nothing is heard).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];
        private int sampleFrames;
        private int channelCount;
        private int sampleRate;

        private AudioClip()
        {
        }

        /// <summary>Number of sample frames (one frame holds one sample per channel).</summary>
        public int samples
        {
            get { return sampleFrames; }
        }

        public int channels
        {
            get { return channelCount; }
        }

        public int frequency
        {
            get { return sampleRate; }
        }

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return sampleRate > 0 ? (float)sampleFrames / sampleRate : 0f; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0)
            {
                throw new System.ArgumentException("Length of created clip must be larger than 0", "lengthSamples");
            }
            if (channels <= 0)
            {
                throw new System.ArgumentException("Number of channels in created clip must be greater than 0", "channels");
            }
            if (frequency <= 0)
            {
                throw new System.ArgumentException("Frequency in created clip must be greater than 0", "frequency");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.sampleFrames = lengthSamples;
            clip.channelCount = channels;
            clip.sampleRate = frequency;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>
        /// Copies interleaved samples from the clip into <paramref name="data"/>, starting at the
        /// sample frame <paramref name="offsetSamples"/>. A read past the end wraps to the start.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0 || offsetSamples < 0)
            {
                return false;
            }
            int start = (offsetSamples * channelCount) % this.data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(start + i) % this.data.Length];
            }
            return true;
        }

        /// <summary>
        /// Copies interleaved samples from <paramref name="data"/> into the clip, starting at the
        /// sample frame <paramref name="offsetSamples"/>. A write past the end wraps to the start.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0 || offsetSamples < 0)
            {
                return false;
            }
            int start = (offsetSamples * channelCount) % this.data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(start + i) % this.data.Length] = data[i];
            }
            return true;
        }
    }
}
