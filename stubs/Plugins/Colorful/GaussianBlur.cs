// Stand-in for Colorful FX's GaussianBlur image effect: keeps its settings; draws nothing.
using UnityEngine;

namespace Colorful
{
    public class GaussianBlur : MonoBehaviour
    {
        public int Passes;
        public float Amount;
        public float Downscaling;
    }
}
