namespace NetObjects
{
    /// <summary>
    /// A networked component whose state is a NetData of type T. The instance lives as long as
    /// the component: deserialization reads into it, so handlers attached to it stay attached.
    /// </summary>
    public abstract class NetBehaviour<T> : NetBehaviour where T : NetData, new()
    {
        [System.NonSerialized]
        private T m_Data = new T();

        public T Data { get { return m_Data; } }

        public override NetDataType DataType { get { return m_Data.DataType; } }

        internal override NetData SerializedData { get { return m_Data; } }
    }
}
