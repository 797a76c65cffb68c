// Stand-in for Unity's Cinematic Image Effects DepthOfField: keeps its focus settings; draws nothing.
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects
{
    public class DepthOfField : MonoBehaviour
    {
        [System.Serializable]
        public class FocusSettings
        {
            public Transform transform;
        }

        public FocusSettings focus = new FocusSettings();
    }
}
