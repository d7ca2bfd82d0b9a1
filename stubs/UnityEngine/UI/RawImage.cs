// Stand-in for Unity's UnityEngine.UI.RawImage: a UI element showing a texture; draws nothing.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
    }
}
