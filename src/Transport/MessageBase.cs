namespace Transport
{
    /// <summary>
    /// Base of every message sent through a NetworkConnection. A message with no body keeps the
    /// empty defaults; one with fields overrides both methods and calls base first.
    /// </summary>
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }
}
