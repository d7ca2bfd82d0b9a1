// Stand-in for Unity's UnityEngine.Graphics: executing a command buffer draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }
}
