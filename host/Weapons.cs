// The fight's items that lie on the start tile: a dynamite (a throwable weapon whose throw lights its fuse; it blows
// up after its delay and hurts what is within its radius), a bow and its arrows (a ranged weapon: the held right
// button aims, a left click shoots an arrow); and the turrets' bullet. Each is an item of the "Items" group as Items builds them,
// with its held model and its line in Data/Weapons.xml; the art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class Weapons
    {
        // Id, type, stack, tags, and the place on the start tile (south of the players' start places).
        static readonly (string Id, ItemType Type, int Max, ItemTag[] Tags, float X, float Z)[] s_Items =
        {
            ("Dynamite", ItemType.Weapon, 1, new[] { ItemTag.Throwable }, -6f, -8f),
            ("Bow", ItemType.Weapon, 1, new ItemTag[0], -6f, -12f), ("Arrow", ItemType.Arrow, 20, new ItemTag[0], -6f, -14f),
        };

        public static void Register(PrefabStorage storage)
        {
            var prefabs = new List<NetIdentity>();
            foreach (var item in s_Items)
                prefabs.Add(Items.Item(item.Id, item.Type, item.Max, item.Tags));
            Explosive(prefabs[0].gameObject);
            // The turrets' shot, thrown from their barrels; gone once it hits.
            prefabs.Add(Items.Item("TurretBullet", ItemType.Weapon, 1, new ItemTag[0]));
            Set(prefabs[prefabs.Count - 1].GetComponent<ItemModel>(), "m_RemoveOnThrowHit", true);
            WorldPrefabs.AddToGroup(storage, "Items", prefabs.ToArray());
            foreach (var item in s_Items)
                Items.SetFakeObject(storage, item.Id, Items.Fake(item.Id));
            foreach (NetIdentity player in WorldPrefabs.Group(storage, "Players"))
                Aiming(player.GetComponentInChildren<Animator>(true).runtimeAnimatorController);
            foreach (NetIdentity tile in WorldPrefabs.Group(storage, "Tiles"))
                if (tile.name == "Start-2")
                    foreach (var item in s_Items)
                        tile.GetComponent<TileTemplate>().objects.Add(new ObjectTemplate { id = item.Id, localPosition = new Vector3(item.X, 0f, item.Z), localEulerAngles = Vector3.zero });
        }

        // The characters' aiming: held while Aim is set, its end allows the shot (the event CanShoot); the shot.
        static void Aiming(RuntimeAnimatorController controller)
        {
            Animators.Events(Animators.State(controller, "Aim", 0.5f, whileBool: "Aim"), (0.4f, "CanShoot", 0));
            Animators.State(controller, "Shoot", 0.3f, "Shoot");
        }

        // The explosive: its fuse (the item's health) burns for 8 s once lit, then the blast hurts everything within 6 m
        // by 50 and pushes the bodies around.
        static void Explosive(GameObject dynamite)
        {
            var explosive = dynamite.AddComponent<ExplosiveItem>();
            var data = new ExplosiveItemComponent();
            Set(data, "m_Damage", 50f);
            // Its blast cooks the food that lies within it (Cockable).
            Set(data, "m_CanCookFood", true);
            Set(explosive, "m_Data", data);
            FillTree(dynamite);
        }
    }
}
