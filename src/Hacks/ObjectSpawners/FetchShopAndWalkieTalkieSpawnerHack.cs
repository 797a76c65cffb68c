#pragma warning disable CS0618 // Type or member is obsolete
using System.Collections.Generic;
using UnityEngine;

namespace Hacks.ObjectSpawners
{
    [System.Obsolete()]
    public class FetchShopAndWalkieTalkieSpawnerHack : MonoBehaviour
    {
        /// <summary>
        /// Each entry pairs an object id with the transform that gives its position.
        /// </summary>
        public List<ObjectSpawnerData> ObjectsToSpawn;
    }

    [System.Serializable]
    public class ObjectSpawnerData
    {
        public string Id;
        public Transform Placer;
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
