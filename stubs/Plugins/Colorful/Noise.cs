// Stand-in for Colorful FX's Noise image effect: draws nothing.
using UnityEngine;

namespace Colorful
{
    public class Noise : MonoBehaviour
    {
    }
}
