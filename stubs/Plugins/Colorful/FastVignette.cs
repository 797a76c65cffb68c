// Stand-in for Colorful FX's FastVignette image effect: keeps its settings; draws nothing.
using UnityEngine;

namespace Colorful
{
    public class FastVignette : MonoBehaviour
    {
        public Color Color;
        public float Darkness;
        public float Sharpness;
        public Vector2 Center;
    }
}
