/*
 * Pairs each child NetSubIdentityId component with a networked object of its own, keeping the
 * pairing in Data.SubUIDs as a map from sub id to object UID. When this peer gains authority, it
 * drops map entries whose sub id has no matching child. It then creates a local object for each
 * child that has no entry. On other peers, deserialization first hides children that lack a valid
 * UID. It then binds each mapped child to its object, either at once or, if the object has not
 * reached the local store yet, through a creation handler that OnDestroy unregisters.
 */
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
    public class NetSubIdentityManager : NetBehaviour<NetSubIdentityManagerData>
    {
        [SerializeField, HideInInspector]
        private List<NetSubIdentityId> m_SubIdentites;
        public IEnumerable<ushort> SubIdentites => m_SubIdentites.Select(s => s.SubId);

        /// <summary>
        /// Set by the first PreDeserialize, so children are hidden only once and later updates
        /// leave their active state alone.
        /// </summary>
        private bool m_IdentitiesDisabled;

        private void OnValidate()
        {
            // Only children are searched, not this GameObject itself; the list is rebuilt on
            // inspector validation and serialized, so runtime code reads what the editor stored.
            m_SubIdentites = ComponentHelper.FindComponentsInGameObject<NetSubIdentityId>(
                gameObject,
                ComponentHelper.SeekPriority.ChildrenOnly
            ).ToList();
        }

        public override void OnAuthority(bool hasAuthority)
        {
            base.OnAuthority(hasAuthority);

            if(hasAuthority)
            {
                {
                    // Keys are copied to an array first, because removing from the dictionary
                    // while enumerating its key collection would throw.
                    var subIds = Data.SubUIDs.Keys.ToArray();
                    for(int i = 0; i < subIds.Length; i++)
                    {
                        var subID = subIds[i];

                        if(!m_SubIdentites.Any(s => s.SubId == subID))
                        {
                            // There is no sub identity component with that sub id anymore, so remove it from data
                            Data.SubUIDs.Remove(subID);
                            SetDirty();
                        }
                    }
                }

                foreach (var subId in m_SubIdentites)
                {
                    if(!Data.SubUIDs.ContainsKey(subId.SubId))
                    {
                        // The new object gets an empty prefab id, the parent identity's tile code
                        // and empty data; on success its UID is stored under the sub id and Data
                        // is marked dirty so other peers learn the pairing.
                        if(LocalClient.ObjectCreateHandler.TryCreateWithDataLocal(
                            prefabId: string.Empty,
                            Identity.TileCode,
                            NetData.SerializeEmptyObject(),
                            out var subObject))
                        {
                            Data.SubUIDs[subId.SubId] = subObject.UID;
                            SetDirty();

                            Locator.ObjectCreator.InitSubIdentity(subId.Identity, subObject);
                        }
                        else
                        {
                            Debug.LogError("ВСЁ ПОШЛО ПИЗДОЙ!!!");
                        }
                    }
                }
            }
        }

        // Check if all sub identities have server's version consistency
        public bool Ready => Initialized && m_SubIdentites.Count == Data.SubUIDs.Count;

        private void Log(string log)
        {
            if(Locator.DebugSettings.LogSubIdentityManager)
            {
                Debug.Log($"SubMan {this.gameObject.name} | {log}", this);
            }
        }

        protected override void PreDeserialize()
        {
            base.PreDeserialize();

            if(!m_IdentitiesDisabled)
            {
                foreach (var subId in m_SubIdentites)
                {
                    // Barely hide what's not available yet
                    if(!subId.UID.IsValid)
                    {
                        subId.gameObject.SetActive(false);
                    }
                }

                m_IdentitiesDisabled = true;
            }
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();

            foreach (var kvp in Data.SubUIDs)
            {
                var subNetId = m_SubIdentites.FirstOrDefault(x => x.SubId == kvp.Key);
                if(subNetId != null)
                {
                    // Children that already hold a valid UID count as bound and are skipped, so
                    // repeated deserializations do not bind them again.
                    if(!subNetId.UID.IsValid)
                    {
                        var obj = LocalClient.Store.GetDataReadOnly(kvp.Value);
                        if(obj != null)
                        {
                            Locator.ObjectCreator.InitSubIdentity(subNetId.Identity, obj);
                        }
                        else
                        {
                            // Wait for object to appear on client
                            Locator.Client.Store.AddCreationHandler(
                                kvp.Value,
                                OnObjectCreated
                            );
                        }
                    }
                }
            }
        }

        private void OnObjectCreated(IKVObjectSlave obj)
        {
            // Find key for uid
            var id = Data.SubUIDs.First(y => y.Value == obj.UID).Key;
            // Reverse lookup from UID to sub id, then to the child; both use First, which throws
            // if the UID is no longer mapped or no child has that sub id.
            var subId = m_SubIdentites.First(x => x.SubId == id);

            Locator.ObjectCreator.InitSubIdentity(subId.Identity, obj);
        }

        private void OnDestroy()
        {
            foreach (var kvp in Data.SubUIDs)
            {
                // Handlers are removed for every mapped UID, bound or not; the null-conditional
                // chain lets this run when the locator, client or store is already gone.
                Locator?.Client?.Store?.RemoveCreationHandler(kvp.Value, OnObjectCreated);
            }
        }

        public override string DebugInfo => base.DebugInfo +
            $"\nRegistered identities: [{string.Join(", ", Data.SubUIDs.Values.Select(x => Locator.ObjectCreator.Get(x).ToString()).ToArray())}]" + 
            $"\nIdentities: [{string.Join(", ", m_SubIdentites.Select(x => x.name).ToArray())}]";
    }
}
