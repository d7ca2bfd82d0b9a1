// Stand-in for Unity's UnityEngine.Texture: an image asset; holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}
