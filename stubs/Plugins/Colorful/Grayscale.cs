// Stand-in for Colorful FX's Grayscale image effect: keeps its settings; draws nothing.
using UnityEngine;

namespace Colorful
{
    public class Grayscale : MonoBehaviour
    {
        public float RedLuminance;
        public float GreenLuminance;
        public float BlueLuminance;
        public float Amount;
    }
}
