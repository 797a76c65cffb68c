// Stand-in for Colorful FX's Vintage image effect: only its list of filters is used.
using UnityEngine;

namespace Colorful
{
    public class Vintage : MonoBehaviour
    {
        public enum InstragramFilter
        {
            None,
            Earlybird
        }
    }
}
