/*
 * Serves networked prefabs by string id from a ScriptableObject asset that lists groups of prefab
 * entries. Assigning instance runs Load, which rebuilds lookup maps from the serialized groups: an
 * int hash per id, the ids in each group, the NetIdentity prefab, optional per-character
 * sub-objects and an optional fake model. The static accessors then read these maps through the
 * shared instance, so instance must be set before they are used. Most of them throw or log when
 * the instance, the id or the group is missing, and the hash conversions let ids travel as ints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using NetObjects;

[CreateAssetMenu(fileName = "PrefabStorage", menuName = "Data/PrefabStorage", order = 1)]
public sealed class PrefabStorage : ScriptableObject
{
    [Serializable]
    private class GroupData
    {
        public string GroupId;
        public PrefabData[] PrefabData;

        public GroupData()
        {
            GroupId = String.Empty;
            PrefabData = null;
        }
    }

    [Serializable]
    private class PrefabData
    {
        public string PrefabId;
        public NetIdentity Prefab;
        public GameObject[] SubObjects;
        public ItemModelFake FakeObject;

        public PrefabData()
        {
            PrefabId = String.Empty;
            Prefab = null;
        }
    }

    /// <summary>
    /// Set only through instance, whose setter also loads it.
    /// </summary>
    private static PrefabStorage s_Instance;

    [SerializeField]
    private List<GroupData> m_GroupData = new List<GroupData>();

    private Dictionary<int, string> m_Ids = new Dictionary<int, string>();
    private Dictionary<string, List<string>> m_Groups = new Dictionary<string, List<string>>();
    private Dictionary<string, NetIdentity> m_Prefabs = new Dictionary<string, NetIdentity>();
    private Dictionary<string, List<GameObject>> m_SkinnedMeshPrefabs = new Dictionary<string, List<GameObject>>();
    private Dictionary<string, ItemModelFake> m_FakeObjects = new Dictionary<string, ItemModelFake>();

    private PrefabStorage()
    {
    }

    public static PrefabStorage instance
    {
        get
        {
            return s_Instance;
        }
        // Assigning rebuilds every map through Load; assigning null throws at the Load call.
        set
        {
            s_Instance = value;
            s_Instance.Load();
        }
    }

    /// <summary>
    /// Returns null if the object could not be created, otherwise the clone's T component, which is
    /// itself null when the clone has none.
    /// </summary>
    public static T CreateObject<T>(string id, Vector3 position, Quaternion rotation, Transform parent) where T : Component
    {
        GameObject go = CreateObject(id, position, rotation, parent);
        if (go != null)
        {
            return go.GetComponent<T>();
        }

        return null;
    }

    /// <summary>
    /// Instantiate the prefab and return its reference
    /// </summary>
    public static GameObject CreateObject(string id, Vector3 position, Quaternion rotation, Transform parent)
    {
        // A missing instance returns null, but an unknown id throws.
        if( instance == null )
        {
            return null;
        }
        if( instance.m_Prefabs.ContainsKey(id) )
        {
            return Instantiate(instance.m_Prefabs[id].gameObject, position, rotation, parent);
        }

        throw new Exception( String.Format("Object with id {0} not found", id) );
    }

    /// <summary>
    /// Reverse lookup by a linear scan of m_Ids; an unknown id yields the default key 0.
    /// </summary>
    public static int GetHash(string id)
    {
        if( instance == null )
        {
            throw new InvalidOperationException("Prefab storage instance is null");
        }
        return instance.m_Ids.FirstOrDefault(kvp => kvp.Value == id).Key;
    }

    /// <summary>
    /// Inverse of GetHash; throws for a hash that Load did not register.
    /// </summary>
    public static string GetId(int hash)
    {
        if( instance == null )
        {
            throw new NullReferenceException("Prefab storage instance is Null");
        }
        if( !instance.m_Ids.ContainsKey(hash) )
        {
            throw new Exception("Id of hash " + hash + " not gound");
        }
        return instance.m_Ids[hash];
    }

    public static GameObject Get(string id)
    {
        NetIdentity prefabNetIdentity = GetPrefab(id);
        if( prefabNetIdentity != null )
        {
            return prefabNetIdentity.gameObject;
        }
        return null;
    }


    /// <summary>
    /// Yields only prefabs that carry a T; the filter runs lazily, at enumeration.
    /// </summary>
    public static IEnumerable<T> All<T>() where T : Component
    {
        if( instance == null )
        {
            throw new NullReferenceException("Prefab storage instance is Null");
        }
        return instance.m_Prefabs.Values.Select(v => v.GetComponent<T>()).Where(v => v != null);
    }

    /// <summary>
    /// Instance method that loads first when the prefab map is empty, then yields one entry per
    /// prefab, with null where T is missing.
    /// </summary>
    public IEnumerable<T> AllPrefabs<T>() where T : Component
    {
        if(m_Prefabs.Count == 0)
        {
            Load();
        }
        return m_Prefabs.Values.Select(v => v.GetComponent<T>());
    }

    public static T Get<T>(string id) where T : class
    {
        T component = GetPrefab(id).GetComponent<T>();
        if( component == null )
        {
            Debug.LogError(string.Format("Prefab with id:{0}, missing component of type {1}", id, typeof(T).Name));
        }
        return component;
    }

    /// <summary>
    /// Logs and returns null for ids that were registered without a FakeObject.
    /// </summary>
    public static ItemModelFake GetFakeObject(string id)
    {
        if( string.IsNullOrEmpty(id) )
        {
            throw new Exception("Invalid id: " + id);
        }

        if(!instance.m_FakeObjects.ContainsKey(id))
        {
            Debug.LogError("No fake object for prefab with id: " + id);
            return null;
        }
        return instance.m_FakeObjects[id];
    }

    /// <summary>
    /// Ids without sub-objects fall back to the plain prefab. Otherwise it picks the sub-object
    /// named by the id followed by the character's ToString text, and returns null when no
    /// sub-object has exactly that name.
    /// </summary>
    public static GameObject GetView(string id, PlayerCharacter playerCharacter)
    {
        if( string.IsNullOrEmpty(id) )
        {
            throw new Exception("Invalid id: " + id);
        }
        if (!instance.m_SkinnedMeshPrefabs.ContainsKey(id))
        {
            return GetPrefab(id).gameObject;
        }

        var objList = instance.m_SkinnedMeshPrefabs[id];
        if(objList == null)
        {
            Debug.LogError("No skinned objects for prefab with id: " + id);
        }

        var targetId = id + playerCharacter.ToString();
        return instance.m_SkinnedMeshPrefabs[id].FirstOrDefault(o => o.name == targetId);
    }

    /// <summary>
    /// Central lookup: throws on an empty id or a missing instance, and logs and returns null for
    /// an unknown id. It also logs but still returns an entry whose prefab is null.
    /// </summary>
    private static NetIdentity GetPrefab(string id)
    {
        if( string.IsNullOrEmpty(id) )
        {
            throw new Exception("Invalid id: " + id);
        }
        if( instance == null )
        {
            throw new NullReferenceException("Prefab storage instance is Null");
        }
        if( !instance.m_Prefabs.ContainsKey(id) )
        {
            Debug.LogError("Prefab not found: " + id);
            return null;
        }

        var prefab = instance.m_Prefabs[id];

        if( prefab == null )
        {
            Debug.LogError("Prefab is null: " + id);
        }

        return prefab;
    }

    /// <summary>
    /// Returns the list held by the map itself, so changes the caller makes alter the group until
    /// the next Load.
    /// </summary>
    public static List<string> GetGroupIds(string groupId)
    {
        if( instance == null )
        {
            throw new NullReferenceException("Prefab storage instance is Null");
        }

        List<string> ids = null;
        if( !instance.m_Groups.TryGetValue(groupId, out ids) )
        {
            throw new Exception(string.Format("Cant find group with id {0}", groupId));
        }

        return ids;
    }

    public static IEnumerable<NetIdentity> GetGroupPrefabs(string groupId)
    {
        if( instance == null )
        {
            throw new NullReferenceException("Prefab storage instance is Null");
        }

        List<string> ids = null;

        if( !instance.m_Groups.TryGetValue(groupId, out ids) )
        {
            throw new Exception(string.Format("Cant find group with id {0}", groupId));
        }

        return GetPrefabs(ids.ToArray());
    }

    /// <summary>
    /// Yields prefabs whose key matches any given id, in dictionary order rather than argument
    /// order. Unknown ids are skipped, and the query runs only when enumerated.
    /// </summary>
    public static IEnumerable<NetIdentity> GetPrefabs(params string[] ids)
    {
        return instance.m_Prefabs.Where(kvp => ids.Any(s => s == kvp.Key)).Select(kvp => kvp.Value);
    }

    /// <summary>
    /// Fresh maps replace the old ones, so reloading keeps no stale entries.
    /// </summary>
    private void Load()
    {
        m_Ids = new Dictionary<int, string>();
        m_Groups = new Dictionary<string, List<string>>();
        m_Prefabs = new Dictionary<string, NetIdentity>();
        m_SkinnedMeshPrefabs = new Dictionary<string, List<GameObject>>();
        m_FakeObjects = new Dictionary<string, ItemModelFake>();

        foreach( var group in m_GroupData )
        {
            var ids = new List<string>();

            foreach( var prefab in group.PrefabData )
            {
                // Converted to an int key, so a repeated PrefabId or a hash collision throws here;
                // a repeated GroupId throws later, at m_Groups.Add.
                var hashedId = new KeyValueStorage.HashId(prefab.PrefabId);
                if( m_Ids.ContainsKey(hashedId) )
                {
                    throw new Exception(string.Format("Already has prefab with id: {0} prefab id: {1}", hashedId, prefab.PrefabId));
                }
                
                // A null prefab is only logged; it is still registered, and GetPrefab logs it
                // again on lookup.
                if (prefab.Prefab == null)
                {
                    Debug.LogError("Prefab is null: "+prefab.PrefabId);
                }

                m_Ids.Add(hashedId, prefab.PrefabId);
                ids.Add(prefab.PrefabId);
                m_Prefabs.Add(prefab.PrefabId, prefab.Prefab);

                // Only entries with at least one sub-object go into the skinned map, which GetView
                // checks to choose between a sub-object and the plain prefab.
                if (prefab.SubObjects.Any())
                {
                    m_SkinnedMeshPrefabs.Add(prefab.PrefabId, prefab.SubObjects.ToList());
                }

                if (prefab.FakeObject != null)
                {
                    m_FakeObjects.Add(prefab.PrefabId, prefab.FakeObject);
                }
            }
            m_Groups.Add(group.GroupId, ids);
        }
    }
}
