// Stand-in for the Unity engine: AudioSource, a silent playback model driven by AudioSettings.dspTime.
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the settings of a source and works out its play position from the DSP clock: a
    /// source started at DSP time t0 from clip position p0 is at p0 + (dspTime - t0) * pitch.
    /// A scheduled source is not playing until its start time arrives. A source that does not
    /// loop stops by itself once the clip end is passed, and its time goes back to 0.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private AudioClip m_clip;
        private float m_volume = 1f;
        private float m_pitch = 1f;
        private float m_panStereo;
        private bool m_loop;
        private bool m_playOnAwake = true;
        private AudioMixerGroup m_outputAudioMixerGroup;

        // Playback state: started (or scheduled) at DSP time startDsp from clip position startPosition.
        private bool m_started;
        private double m_startDsp;
        private double m_startPosition;
        // Position kept while not playing (set through time; 0 after Stop or the end).
        private float m_idlePosition;
        // True when time was set since the last start; Play then starts from that position.
        private bool m_seeked;

        public AudioClip clip
        {
            get { return m_clip; }
            set
            {
                if (value != m_clip)
                {
                    // A new clip ends what was playing and starts again from its beginning.
                    m_started = false;
                    m_idlePosition = 0f;
                    m_seeked = false;
                }
                m_clip = value;
            }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_pitch; }
            set
            {
                Reanchor();
                m_pitch = value;
            }
        }

        public float panStereo
        {
            get { return m_panStereo; }
            set { m_panStereo = Mathf.Clamp(value, -1f, 1f); }
        }

        public bool loop
        {
            get { return m_loop; }
            set
            {
                Reanchor();
                m_loop = value;
            }
        }

        public bool playOnAwake
        {
            get { return m_playOnAwake; }
            set { m_playOnAwake = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_outputAudioMixerGroup; }
            set { m_outputAudioMixerGroup = value; }
        }

        /// <summary>True from Play or PlayScheduled until the clip end (forever when looping).</summary>
        public bool isPlaying
        {
            get
            {
                Settle(AudioSettings.dspTime);
                return m_started;
            }
        }

        /// <summary>Play position in seconds.</summary>
        public float time
        {
            get
            {
                double now = AudioSettings.dspTime;
                Settle(now);
                if (!m_started)
                {
                    return m_idlePosition;
                }
                return (float)PositionAt(now);
            }
            set
            {
                double now = AudioSettings.dspTime;
                Settle(now);
                float position = value < 0f ? 0f : value;
                if (m_clip != null && position > m_clip.length)
                {
                    position = m_clip.length;
                }
                if (m_started)
                {
                    if (now > m_startDsp)
                    {
                        m_startDsp = now;
                    }
                    m_startPosition = position;
                }
                else
                {
                    m_idlePosition = position;
                }
                m_seeked = true;
            }
        }

        /// <summary>Play position in sample frames of the clip.</summary>
        public int timeSamples
        {
            get
            {
                if (m_clip == null)
                {
                    return 0;
                }
                int position = (int)(time * m_clip.frequency);
                return position < m_clip.samples ? position : m_clip.samples;
            }
        }

        public void Play()
        {
            Begin(AudioSettings.dspTime);
        }

        /// <summary>Starts playing at the given DSP time (at once if that time has passed).</summary>
        public void PlayScheduled(double time)
        {
            double now = AudioSettings.dspTime;
            Begin(time > now ? time : now);
        }

        public void Stop()
        {
            m_started = false;
            m_idlePosition = 0f;
            m_seeked = false;
        }

        private void Begin(double startDsp)
        {
            double now = AudioSettings.dspTime;
            Settle(now);
            if (m_clip == null)
            {
                return;
            }
            double position;
            if (m_seeked || !m_started)
            {
                // Start from the position that was set (or that the stopped source holds).
                position = m_started ? PositionAt(now) : m_idlePosition;
            }
            else
            {
                // Playing again while playing restarts the clip.
                position = 0.0;
            }
            m_started = true;
            m_startDsp = startDsp;
            m_startPosition = position;
            m_seeked = false;
        }

        /// <summary>Clip position at the DSP time <paramref name="now"/> while started.</summary>
        private double PositionAt(double now)
        {
            if (now <= m_startDsp)
            {
                return m_startPosition;
            }
            double position = m_startPosition + (now - m_startDsp) * m_pitch;
            double length = m_clip != null ? m_clip.length : 0.0;
            if (m_loop && length > 0.0)
            {
                position %= length;
                if (position < 0.0)
                {
                    position += length;
                }
            }
            else if (position > length)
            {
                position = length;
            }
            else if (position < 0.0)
            {
                position = 0.0;
            }
            return position;
        }

        /// <summary>Ends a source that has passed the end of its clip.</summary>
        private void Settle(double now)
        {
            if (!m_started)
            {
                return;
            }
            if (m_clip == null)
            {
                Stop();
                return;
            }
            if (m_loop || now < m_startDsp)
            {
                return;
            }
            double position = m_startPosition + (now - m_startDsp) * m_pitch;
            if (position >= m_clip.length || position < 0.0)
            {
                Stop();
            }
        }

        /// <summary>Moves the start point to now, so a change of pitch or loop applies from now on.</summary>
        private void Reanchor()
        {
            double now = AudioSettings.dspTime;
            Settle(now);
            if (m_started && now > m_startDsp)
            {
                m_startPosition = PositionAt(now);
                m_startDsp = now;
            }
        }
    }
}
