// Stand-in for Unity's ParticleSystem (UnityEngine): no particles are drawn. It keeps its settings
// (the main and shape modules as the game uses them) and knows when it plays and for how long it is
// alive: while playing (it loops, as by default), and until the particles' lifetime has passed after
// it stops.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float duration = 5f;
        float startLifetime = 5f;
        float radius = 1f;
        bool emitting = true;
        bool playing;
        float stopTime = float.NegativeInfinity;

        public bool playOnAwake = true;

        public struct Burst
        {
            public Burst(float time, short minCount, short maxCount) { }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get { return system.duration; } set { system.duration = value; } }
            public float startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public float radius { get { return system.radius; } set { system.radius = value; } }
        }

        public struct EmissionModule
        {
            public void SetBursts(Burst[] bursts) { }
        }

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(); } }

        public bool enableEmission { get { return emitting; } set { emitting = value; } }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            if (playing) stopTime = Time.time;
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
            if (playing) return true;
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
