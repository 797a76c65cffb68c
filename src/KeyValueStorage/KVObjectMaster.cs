/*
 * Holds one stored object together with its owner, the clients that observe it, and change
 * tracking. A DownChange marks it dirty. Launder then closes a round: it records which clients
 * received that version, clears the flag and takes the current Data as OldData. The owner is
 * always kept among the observers, because RemoveObserver refuses to drop it.
 */
using System;
using System.Collections.Generic;
using Transport;

namespace KeyValueStorage
{
    public class KVObjectMaster : KVObject, IKVObjectMaster
    {
        public KVObjectMaster(UID uid, ushort tileCode, byte[] data, ClientId ownerId, string prefabId, bool sleeping, FormatVersion format, bool permanentOwner = false) : base(uid, tileCode, data, prefabId, format)
        {
            OwnerId = ownerId;
            OldData = data;
            Sleeping = sleeping;
            HasPermanentOwner = permanentOwner;
        }

        public bool Sleeping { get; set; }

        public ClientId OwnerId { get; set; }

        public bool PermanentOwner { get; set; }
        public bool HasPermanentOwner { get; private set; }

        public IEnumerable<ClientId> Observers => m_Observers;

        public IEnumerable<ClientId> UpdatedOnClients => Observers;

        private HashSet<ClientId> m_Observers = new HashSet<ClientId>();
        private HashSet<ClientId> m_LastVersionOwners = new HashSet<ClientId>();

        /// <summary>
        /// A new observer is also counted among the holders of the last version, as well as among
        /// the observers.
        /// </summary>
        public void AddObserver(ClientId observer)
        {
            m_Observers.Add(observer);
            m_LastVersionOwners.Add(observer);
        }

        /// <summary>
        /// Removing the owner throws. Any other client is dropped only from the observers; the
        /// last-version set keeps it until the next Launder replaces that set.
        /// </summary>
        public void RemoveObserver(ClientId clientId)
        {
            if (clientId == OwnerId)
            {
                throw new InvalidOperationException("Trying to remove owner " + clientId + " from observers of " + UID);
            }
            m_Observers.Remove(clientId);
        }

        public void ChangeTileIndex(ushort newTileCode)
        {
            TileCode = newTileCode;
        }

        public byte[] OldData { get; private set; }

        public bool Dirty { get; private set; }



        /// <summary>
        /// Any applied change marks the object as needing to be sent, whatever it changed.
        /// </summary>
        public override void DownChange(byte[] newData, ushort tileCode, FormatVersion newFormat)
        {
            base.DownChange(newData, tileCode, newFormat);
            Dirty = true;
        }

        /// <summary>
        /// Call this after the current data has gone out. The receivers replace the last-version
        /// set, Dirty clears, and OldData becomes Data, so the next DownChange starts a new round.
        /// </summary>
        public void Launder(IEnumerable<ClientId> receivers)
        {
            m_LastVersionOwners.Clear();
            m_LastVersionOwners.UnionWith(receivers);
            Dirty = false;
            OldData = Data;
        }
    }
}
