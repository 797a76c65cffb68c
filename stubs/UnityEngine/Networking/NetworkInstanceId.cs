// Stand-in for Unity's high-level networking NetworkInstanceId: the id of a networked object.
namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        public static readonly NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);

        private readonly uint m_Value;

        private NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public uint Value => m_Value;
    }
}
