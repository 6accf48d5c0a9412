// Stand-in for Unity's ParticleSystem (UnityEngine): no particles are drawn. It keeps its settings
// (the main, shape and emission modules as the game uses them) and knows when it plays and for how
// long it is alive: while playing, or until its duration and the particles' lifetime have passed.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float duration = 5f;
        float startLifetime = 5f;
        bool loop = true;
        float radius = 1f;
        Burst[] bursts = new Burst[0];
        bool emitting = true;
        bool playing;
        float playTime;
        float stopTime = float.NegativeInfinity;

        public bool playOnAwake = true;

        public struct Burst
        {
            public float time;
            public short minCount;
            public short maxCount;

            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get { return system.duration; } set { system.duration = value; } }
            public float startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public float radius { get { return system.radius; } set { system.radius = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public void SetBursts(Burst[] bursts) { system.bursts = (Burst[])bursts.Clone(); }
        }

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool enableEmission { get { return emitting; } set { emitting = value; } }

        public void Play()
        {
            playing = true;
            playTime = Time.time;
        }

        public void Stop()
        {
            if (playing) stopTime = Mathf.Min(Time.time, loop ? Time.time : playTime + duration);
            playing = false;
        }

        public bool IsAlive(bool withChildren)
        {
            if (IsAliveSelf()) return true;
            if (!withChildren || gameObject == null) return false;
            foreach (ParticleSystem child in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                if (child != this && child.IsAliveSelf()) return true;
            return false;
        }

        bool IsAliveSelf()
        {
            if (playing) return loop || Time.time < playTime + duration + startLifetime;
            return Time.time < stopTime + startLifetime;
        }

        internal override void Wake()
        {
            if (playOnAwake && !playing) Play();
            base.Wake();
        }

        internal override void Sleep()
        {
            playing = false;
            stopTime = float.NegativeInfinity;
        }
    }
}
