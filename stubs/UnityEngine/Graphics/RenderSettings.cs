// Stand-in for Unity's UnityEngine.RenderSettings and FogMode: the scene's lighting and fog values, kept and not rendered.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3,
    }

    /// <summary>
    /// These values persist across scene loads here, whereas Unity loads them per scene.
    /// </summary>
    public sealed class RenderSettings : Object
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
    }
}
