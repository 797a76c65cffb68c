// Stand-in for Colorful FX's DynamicLookup image effect: keeps its settings; draws nothing.
using UnityEngine;

namespace Colorful
{
    public class DynamicLookup : MonoBehaviour
    {
        public Color Black;
        public float Amount;
    }
}
