namespace NetObjects
{
    /// <summary>
    /// A networked component with no NetData of its own: it takes part in the object's lifecycle,
    /// commands and rpcs, but not in its serialization.
    /// </summary>
    public abstract class NetBehaviourWithoutData : NetBehaviour
    {
        public override NetDataType DataType { get { return NetDataType.None; } }

        internal override NetData SerializedData { get { return null; } }
    }
}
