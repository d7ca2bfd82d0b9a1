// Stand-in for Unity's UnityEngine.RenderTexture and RenderTextureFormat: a render target that keeps no pixels.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        Default = 7,
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
    }
}
