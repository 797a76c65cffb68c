// Stand-in for Unity's high-level networking NetworkTransform: only its AxisSyncMode, the axes a
// rotation is sent on, is used.
namespace UnityEngine.Networking
{
    public class NetworkTransform : NetworkBehaviour
    {
        public enum AxisSyncMode
        {
            None,
            AxisX,
            AxisY,
            AxisZ,
            AxisXY,
            AxisXZ,
            AxisYZ,
            AxisXYZ
        }
    }
}
