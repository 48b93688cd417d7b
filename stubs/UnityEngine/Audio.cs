// Stand-in for the Unity engine: audio data only. A clip holds its samples.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int m_Samples;
        private int m_Channels;
        private int m_Frequency;
        private float[] m_Data = new float[0];

        private AudioClip()
        {
        }

        // A silent clip of lengthSamples frames of channels values each.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            // The stream argument is ignored and the samples are always kept in memory, whereas in
            // Unity true makes a streamed clip whose data is filled on demand.
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        // Sample frames.
        public int samples
        {
            get { return m_Samples; }
        }

        public int channels
        {
            get { return m_Channels; }
        }

        public int frequency
        {
            get { return m_Frequency; }
        }

        // Interleaved values from frame offsetSamples on, wrapping round the end of the clip.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0 || offsetSamples < 0) return false;
            int start = (int)((long)offsetSamples * m_Channels % m_Data.Length);
            for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0 || offsetSamples < 0) return false;
            int start = (int)((long)offsetSamples * m_Channels % m_Data.Length);
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }

        internal override Object CloneSelf()
        {
            AudioClip clip = new AudioClip();
            clip.m_Samples = m_Samples;
            clip.m_Channels = m_Channels;
            clip.m_Frequency = m_Frequency;
            clip.m_Data = (float[])m_Data.Clone();
            return clip;
        }
    }
}
