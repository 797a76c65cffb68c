// Stand-in for Unity Standard Assets' GlobalFog image effect: keeps its settings; draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class GlobalFog : MonoBehaviour
    {
        public float startDistance;
        public float heightDensity;
    }
}
