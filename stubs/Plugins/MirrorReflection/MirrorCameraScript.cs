// Stand-in for the mirror reflection package's MirrorCameraScript: renders nothing.
using UnityEngine;

public class MirrorCameraScript : MonoBehaviour
{
    public void RenderMirror()
    {
    }
}
