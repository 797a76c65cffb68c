// Stand-in for the Unity engine's UnityEngine.Rendering command buffers. Nothing is rendered: a command buffer
// keeps its name, and its commands draw nothing.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeImageEffects = 18,
    }

    public struct RenderTargetIdentifier
    {
        readonly int m_NameID;
        readonly RenderTexture m_Texture;

        RenderTargetIdentifier(int nameID, RenderTexture texture) { m_NameID = nameID; m_Texture = texture; }

        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID, null);
        public static implicit operator RenderTargetIdentifier(RenderTexture rt) => new RenderTargetIdentifier(0, rt);
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";

        /// <summary>
        /// No command is recorded, unlike Unity, where each call appends a command that runs when
        /// the buffer is executed. Clear and Release have nothing to drop.
        /// </summary>
        public void Clear() { }
        public void Release() { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { }
        public void SetGlobalColor(int nameID, Color value) { }
        public void SetGlobalVector(int nameID, Vector4 value) { }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
    }
}
