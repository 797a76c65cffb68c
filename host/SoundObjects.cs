// The sounds' pool object: the OverlaySound that AudioSystem pops to play a clip once where it is heard (group
// "Pool"), there from the start, since the menus' buttons play their click through it. Its clips are blank.
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class SoundObjects
    {
        public static void Register(PrefabStorage storage)
        {
            GameObject go = EngineLoop.NewPrefab("OverlaySound");
            go.AddComponent<NetIdentity>();
            go.AddComponent<AudioSource>();
            go.AddComponent<OverlaySound>().id = "OverlaySound";
            FillTree(go);
            WorldPrefabs.AddToGroup(storage, "Pool", go.GetComponent<NetIdentity>());
        }
    }
}
