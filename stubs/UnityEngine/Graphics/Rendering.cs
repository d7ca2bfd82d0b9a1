// Stand-in for Unity's UnityEngine.Rendering: CommandBuffer, RenderTargetIdentifier and the enums the game sets; records nothing, draws nothing.
namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4,
    }

    public enum BuiltinRenderTextureType
    {
        CameraTarget = 2,
    }

    public enum CameraEvent
    {
        AfterSkybox = 12,
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }

    public struct RenderTargetIdentifier
    {
        /// <summary>
        /// Both conversions drop their argument, so every identifier is the same empty value,
        /// unlike Unity's, which keep the target they name.
        /// </summary>
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier();
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier();
    }

    public class CommandBuffer
    {
        public CommandBuffer() { }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawRenderer(Renderer renderer, Material material) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { }
        public void SetGlobalColor(string name, Color value) { }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
    }
}
