// Stand-in for Unity's UnityEngine.Canvas: the root of a UI; keeps its scale factor.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}
