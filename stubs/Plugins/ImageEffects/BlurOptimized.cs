// Stand-in for Unity Standard Assets' BlurOptimized image effect: draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
    }
}
