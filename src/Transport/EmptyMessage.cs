/*
 * A message with no payload of its own beyond what MessageBase writes.
 */
using UnityEngine.Networking;

namespace Transport
{
    class EmptyMessage : MessageBase
    { }
}
