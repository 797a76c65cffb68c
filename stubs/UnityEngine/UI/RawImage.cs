// Stand-in for Unity's UI: RawImage, a Graphic that shows a Texture (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
