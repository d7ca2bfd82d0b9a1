// Stand-in for Unity's UnityEngine.Texture and Texture2D: an image asset; holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected Texture() { }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }
}
