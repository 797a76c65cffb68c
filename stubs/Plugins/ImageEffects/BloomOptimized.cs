// Stand-in for Unity Standard Assets' BloomOptimized image effect: keeps its settings; draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BloomOptimized : MonoBehaviour
    {
        public float threshold;
        public float intensity;
        public float blurSize;
        public int blurIterations;
    }
}
