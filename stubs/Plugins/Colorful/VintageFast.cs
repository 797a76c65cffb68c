// Stand-in for Colorful FX's VintageFast image effect: keeps its filter; draws nothing.
using UnityEngine;

namespace Colorful
{
    public class VintageFast : MonoBehaviour
    {
        public Vintage.InstragramFilter Filter;
    }
}
