// Stand-in for Unity's UnityEngine.Sprite: a UI image asset; holds no pixels.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
