// The side quests' last pieces: the madness house's barrel (SideQuest-6), the dark matter lab's alarm lamp (SideQuest-8),
// and the treasures' yard's deadfall trap and wooden box of supplies (SideQuest-10). Their art is missing.
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        // The barrel in the hallway, used, tips over and pours its oil; it sets the hallway's pressure plate (the trap
        // by the entrance) to Active, which it rings no more.
        static void MadnessBarrel(TileTemplate tile)
        {
            var barrel = Terminal<SideQuest6.Barrel>(tile, "Barrel", new Vector3(4f, 0f, -4f), TerminalState.Active);
            Set(barrel, "barrel", Plays(Obj("BarrelBody", barrel.transform), "Fall"));
            Set(barrel, "oil", Plays(Obj("Oil", barrel.transform), "Pour"));
            Set(barrel, "particle", Obj("OilParticle", barrel.transform).AddComponent<ParticleSystem>());
            Set(barrel, "torchTrigger", tile.GetComponentInChildren<SideQuest6.Trap>().gameObject);
        }

        // The lab's alarm lamp: it goes out as the main door's terminal opens the lab, and flashes red from the central
        // terminal's use (the light switch's alarm, which the Broadcaster relays to it).
        static void DarkMatterLamp(TileTemplate tile)
        {
            var lamp = WorldObjects.AddTerminal<SideQuest8.LightObject>(tile, "AlarmLamp", new Vector3(0f, 3f, 8f));
            lamp.gameObject.AddComponent<Light>().intensity = 1.5f;
            Set(lamp, "m_Color", Color.red);
        }

        // The yard's supplies: a deadfall trap baited with a bone, which breaks on the first living player to walk in,
        // and beyond it a wooden box that, used, opens and drops its berries once.
        static void TreasuresSupplies(TileTemplate tile)
        {
            var trap = WorldObjects.AddTerminal<Special.TrapAnimationTrigger>(tile, "DeadfallTrap", new Vector3(6f, 0f, 12f));
            trap.gameObject.layer = LayerMask.NameToLayer("Default");
            Object.DestroyImmediate(trap.GetComponent<BoxCollider>());
            var body = trap.gameObject.AddComponent<CapsuleCollider>();
            body.isTrigger = true;
            body.radius = 1f;
            body.height = 2f;
            Set(trap, "m_TrapAnimator", Plays(Obj("Deadfall", trap.transform), "Break"));
            Set(trap, "Bone", Obj("Bone", trap.transform));
            var box = Terminal<Special.WoodBox>(tile, "WoodBox", new Vector3(6f, 0f, 16f), TerminalState.Active);
            Plays(box.gameObject, "Open");
            Set(box, "item", "Berries");
            Set(box, "itemSpawnPoint", Point(box.transform, "ItemSpawnPoint", new Vector3(0f, 0f, -1f)));
        }

        // The object's animator, whose trigger plays its one clip.
        static Animator Plays(GameObject go, string trigger)
        {
            var controller = new RuntimeAnimatorController { name = trigger, defaultState = "Idle" };
            Animators.State(controller, "Idle", 1f);
            Animators.State(controller, trigger, 1f, trigger);
            var animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }
    }
}
