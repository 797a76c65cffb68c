using System.Collections.Generic;
using UnityEngine;

namespace Transport
{
    /// <summary>
    /// The handlers of a client or a server, by message type, shared by all its connections.
    /// </summary>
    public class NetworkMessageHandlers
    {
        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();

        /// <summary>
        /// Registers the handler, replacing any earlier one for the type.
        /// </summary>
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (handler == null)
            {
                Debug.LogError("RegisterHandler id:" + msgType + " handler is null");
                return;
            }
            m_Handlers[msgType] = handler;
        }

        /// <summary>
        /// Registers the handler only if the type has none yet, so a handler set up earlier is
        /// kept.
        /// </summary>
        public void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler)
        {
            if (handler == null)
            {
                Debug.LogError("RegisterHandlerSafe id:" + msgType + " handler is null");
                return;
            }
            if (!m_Handlers.ContainsKey(msgType))
                m_Handlers.Add(msgType, handler);
        }

        public void UnregisterHandler(short msgType)
        {
            m_Handlers.Remove(msgType);
        }

        public bool HasHandler(short msgType)
        {
            return m_Handlers.ContainsKey(msgType);
        }

        /// <summary>
        /// Null when the type has no handler.
        /// </summary>
        public NetworkMessageDelegate GetHandler(short msgType)
        {
            NetworkMessageDelegate handler;
            m_Handlers.TryGetValue(msgType, out handler);
            return handler;
        }

        /// <summary>
        /// The live map, not a copy.
        /// </summary>
        public Dictionary<short, NetworkMessageDelegate> GetHandlers()
        {
            return m_Handlers;
        }
    }
}
