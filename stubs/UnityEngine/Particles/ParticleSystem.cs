// Stand-in for Unity's UnityEngine.ParticleSystem: keeps whether it was played and its emission rate; emits nothing.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
    }

    public sealed class ParticleSystem : Component
    {
        MinMaxCurve emissionRate;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        // Like Unity's, the module is a view on this system: setting its rate changes the system.
        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rate { get => system.emissionRate; set => system.emissionRate = value; }
        }

        public struct MinMaxCurve
        {
            public float constantMax { get; set; }
            public ParticleSystemCurveMode mode { get; set; }
        }
    }
}
