// Stand-in for the Unity engine: a particle system as settings and play state (nothing is simulated or drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// The modules are handles: they only point at their system, so a change made through a copy
    /// (`var e = ps.emission; e.enabled = false;`) is a change of the system. Live particles exist
    /// only as given to SetParticles; none are emitted or aged.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        private bool playing;
        private float playbackTime;
        private Particle[] liveParticles = new Particle[0];
        private bool emissionEnabled = true;
        private MinMaxCurve emissionRateOverTime = new MinMaxCurve(10f);
        private MinMaxGradient mainStartColor = Color.white;
        private int mainMaxParticles = 1000;
        private Vector3 shapeBox = new Vector3(1f, 1f, 1f);

        public bool isPlaying
        {
            get { return playing; }
        }

        public int particleCount
        {
            get { return liveParticles.Length; }
        }

        public float time
        {
            get { return playbackTime; }
            set { playbackTime = value; }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        /// <summary>Starts this system and the active particle systems below it.</summary>
        public void Play()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                system.playing = true;
            }
        }

        /// <summary>Stops emitting in this system and the active ones below it; live particles stay.</summary>
        public void Stop()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                system.playing = false;
            }
        }

        /// <summary>Copies the live particles into the array and returns how many were copied.</summary>
        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, liveParticles.Length);
            Array.Copy(liveParticles, particles, count);
            return count;
        }

        /// <summary>Replaces the live particles by the first `size` ones of the array (at most maxParticles).</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            int count = Math.Max(0, Math.Min(Math.Min(size, particles.Length), mainMaxParticles));
            Particle[] copy = new Particle[count];
            Array.Copy(particles, copy, count);
            liveParticles = copy;
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.emissionRateOverTime; }
                set { system.emissionRateOverTime = value; }
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.mainStartColor; }
                set { system.mainStartColor = value; }
            }

            public int maxParticles
            {
                get { return system.mainMaxParticles; }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public Vector3 box
            {
                get { return system.shapeBox; }
                set { system.shapeBox = value; }
            }
        }

        /// <summary>A plain value (not a handle): write it back to the module after changing it.</summary>
        public struct MinMaxCurve
        {
            private float max;

            internal MinMaxCurve(float constant)
            {
                max = constant;
            }

            public float constantMax
            {
                get { return max; }
                set { max = value; }
            }
        }

        public struct MinMaxGradient
        {
            private Color gradientColor;

            public Color color
            {
                get { return gradientColor; }
                set { gradientColor = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                MinMaxGradient g = new MinMaxGradient();
                g.gradientColor = color;
                return g;
            }
        }

        public struct Particle
        {
        }
    }
}
