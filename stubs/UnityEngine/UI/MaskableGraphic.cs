// Stand-in for Unity's UI: MaskableGraphic, a Graphic that masks and clippers can clip (UnityEngine.UI).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        /// <summary>Clips the drawing to clipRect; drawing does nothing here.</summary>
        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
        }
    }
}
