using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // Fights, played through the start's input: the creature of the start tile sees the player, comes and bites; the
    // player aims at it and hits it (it bites back, and flees when hurt) until it dies, drops its loot and is removed;
    // after its tile's respawn interval it is back.
    public class FightTests
    {
        // What `look` prints, a line each.
        static string[] Seen() => Look().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();

        // The position that a line of `look` gives.
        internal static Vector3 At(string line)
        {
            string[] xyz = line.Substring(line.IndexOf(" at (") + 5).Split(')')[0].Split(", ");
            return new Vector3(Parse(xyz[0]), Parse(xyz[1]), Parse(xyz[2]));
        }

        static float Parse(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // Walks (or runs, with the sprint key) towards the point with the keys held for a moment (frames): W/S along z,
        // D/A along x.
        internal static void StepTowards(Vector3 from, Vector3 to, int frames = 10, bool sprint = false)
        {
            Vector3 way = to - from;
            string[] keys = { Math.Abs(way.z) > 0.5f ? (way.z > 0 ? "W" : "S") : null, Math.Abs(way.x) > 0.5f ? (way.x > 0 ? "D" : "A") : null, sprint ? "LeftShift" : null };
            foreach (string key in keys.Where(k => k != null))
                Program.Command("hold " + key);
            Program.Frames(frames);
            foreach (string key in keys.Where(k => k != null))
                Program.Command("release " + key);
        }

        [Fact]
        public void TheCreatureBitesThePlayerWhoKillsItForItsLootAndItComesBack()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);

            // The start tile's creature sees the player, comes and bites.
            NewGameTests.Until(() => player.Health.value < 100f);
            Creature creature = UnityEngine.Object.FindObjectsOfType<Creature>().OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();
            Assert.Contains(Seen(), l => l.StartsWith(creature.name) && (At(l) - player.transform.position).magnitude < 3f);

            // The player aims at it and hits it until it dies, running after it when it flees (kept alive and
            // unwearied for the chase, which a hurt creature can draw out), and keeps on its heels through each blow. The
            // tiles stay loaded 2.5 tiles around it (the debug settings' radius), so that the start tile's respawner is
            // still there when the creature dies, however far the chase has led.
            player.ToggleGodeMode();
            DebugSettings settings = player.Locator.DebugSettings;
            float activeRadius = settings.ActiveRadius;
            settings.ActiveRadius = 2.5f;
            Respawner respawner = UnityEngine.Object.FindObjectsOfType<Respawner>().First(r => r.Data.RegistredCreatures.Contains(creature.uid));
            for (int i = 0; i < 600 && !creature.Dead; i++)
            {
                Vector3 target = creature.transform.position;
                if ((target - player.transform.position).magnitude > 1.8f)
                {
                    StepTowards(player.transform.position, target, sprint: true);
                    continue;
                }
                Program.Command(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", target.x, target.z));
                Do("key Mouse0");
                StepTowards(player.transform.position, target, 20, sprint: true);
            }
            Assert.True(creature.Dead);
            Vector3 died = creature.transform.position;

            // Its loot falls on the ground beside it (seen at once: a wolf that the fight drew comes to eat the meat); its
            // body goes.
            Program.Frames(60);
            Assert.Contains(Seen(), l => l.StartsWith("RawMeat(Clone)") && (At(l) - died).magnitude < 3f);
            Program.Frames(7 * 60);
            Assert.True(creature == null);

            // Its tile's respawner brings it back at the end of the third day from then (the new one registered with it).
            int creatures = respawner.Data.RegistredCreatures.Count;
            var control = UnityEngine.Object.FindObjectOfType<DayNightControl>();
            var dayCounted = (Action<int>)typeof(DayNightControl).GetField("DayCounted", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            for (int day = 2; day <= 4; day++)
                dayCounted(day);
            Program.Frames(60);
            Assert.Equal(creatures + 1, respawner.Data.RegistredCreatures.Count);
            settings.ActiveRadius = activeRadius;
        }

        // A new game whose player, kept alive, waits until the start tile's creature has come to it.
        static (Player, Creature) KeptAliveBesideTheCreature()
        {
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            player.ToggleGodeMode();
            NewGameTests.Until(() => (Nearest(player).transform.position - player.transform.position).magnitude < 2f);
            return (player, Nearest(player));
        }

        // A blow at a creature's back doubles the player's chance of a crit: at 50 every blow at its back crits, while
        // those at its face do not all. The player stands 1.2 m behind the creature (turned east), facing its way a
        // little askew, or before it, facing it, and swings: the blow lands where its palm is. The crit's modifier is
        // raised to ten times the 5 to 10 of a blow, and the creature's health to 1000, so that each blow is told apart.
        [Fact]
        public void ABlowAtTheCreaturesBackCritsTwiceAsOften()
        {
            using var home = new TempHome();
            (Player player, Creature creature) = KeptAliveBesideTheCreature();
            player.GetStat(StatType.CritChance).value = 50f;
            player.GetStat(StatType.CritModifier).value = 1000f;
            creature.HealthMax.value = 1000f;
            Transform palm = player.GetComponentsInChildren<Transform>().Single(t => t.name == "PalmRight");
            bool Crits(bool atItsBack)
            {
                creature.Health.value = 1000f;
                creature.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                player.transform.rotation = Quaternion.Euler(0f, atItsBack ? 100f : 270f, 0f);
                player.transform.position = creature.transform.position + (atItsBack ? Vector3.left : Vector3.right) * 1.2f;
                player.Hit(creature, palm.position);
                return creature.Health.value < 1000f - 20f;
            }
            Assert.True(Enumerable.Range(0, 20).All(_ => Crits(true)));
            Assert.False(Enumerable.Range(0, 20).All(_ => Crits(false)));
        }

        // A creature hunts the player who hit it for 10 s from the blow (or from when it last saw the player): the player
        // who hit it and keeps out of its sight for longer is not hunted, and the hologram placed beside it draws its bites.
        [Fact]
        public void TheCreatureHitMoreThanTenSecondsAgoOutOfSightGoesForTheHologramBesideIt()
        {
            using var home = new TempHome();
            (Player player, Creature creature) = KeptAliveBesideTheCreature();
            // The player hits it with the hand.
            float health = creature.Health.value;
            NewGameTests.Until(() =>
            {
                AimAt(creature);
                Do("key Mouse0");
                return creature.Health.value < health;
            });
            Assert.True(creature.Health.value < health, "health " + creature.Health.value);
            // The blow's hurt is healed (so that it does not flee), and the player keeps 25 m from it, out of its sight,
            // for 12 s.
            creature.Health.value = health;
            for (int second = 0; second < 12; second++)
            {
                Vector3 away = (player.transform.position - creature.transform.position).WithY(0f);
                if (away.magnitude < 25f)
                    player.transform.position = creature.transform.position + away.normalized * 25f;
                Program.Frames(60);
            }
            player.Buildings.AuthStartBuildingProcess(GearObjects.Hologram + "Active", creature.transform.position + creature.transform.forward * 1.5f, Quaternion.identity);
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<NetObjects.HologramTrap>() != null);
            NetObjects.HologramTrap hologram = UnityEngine.Object.FindObjectOfType<NetObjects.HologramTrap>();
            NewGameTests.Until(() => hologram == null || hologram.Health.value < 30f, 20);
            Assert.True(hologram == null || hologram.Health.value < 30f);
            Assert.True((creature.transform.position - player.transform.position).magnitude > 15f);
        }

        // Zone 3's tiles (9 tiles out from the centre) spawn the phantom among their creatures: hidden by day.
        [Fact]
        public void AFarTileSpawnsThePhantomOfItsZone()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            // Kept alive among the zone's creatures.
            player.ToggleGodeMode();
            player.transform.position = TileTemplate.GetPosition(new Index(22, 12));
            NewGameTests.Until(() => UnityEngine.Object.FindObjectsOfType<TileTemplate>().Any(t => t.Zone == 3 && t.creaturesPositions.Count > 0));
            TileTemplate far = UnityEngine.Object.FindObjectsOfType<TileTemplate>().First(t => t.Zone == 3 && t.creaturesPositions.Count > 0);
            far.AddCreatures(player.Locator.World.WorldData.zones[3].creatures.Where(c => c.id == Creatures.Phantom).ToArray(), 1);
            // It stands on that tile (the zone's tiles spawn their own too).
            Func<AIPhantom> spawned = () => UnityEngine.Object.FindObjectsOfType<AIPhantom>().FirstOrDefault(p => (p.transform.position - far.transform.position).magnitude < 36f);
            NewGameTests.Until(() => spawned() != null);
            Assert.Contains(Seen(), l => l.StartsWith("Phantom(Clone)") && (At(l) - far.transform.position).magnitude < 36f);
            Creature phantom = spawned().GetComponent<Creature>();
            NewGameTests.Until(() => !phantom.enabled);
            Assert.False(phantom.enabled);
        }

        // Aims at the creature (where it stands now).
        // The right button held aims at the target; once the weapon is drawn (after the animation that plays, such as
        // the pickup's, has ended) a left click shoots, from that far from the target if given (the player set there on
        // its line of aim).
        internal static void Shoot(Player player, Component target, float from = 0f)
        {
            Program.Command("hold Mouse1");
            AimAt(target);
            Program.Frames(50);
            AimAt(target);
            Program.Frames(10);
            NewGameTests.Until(() => player.Control.InAiming);
            Assert.True(player.Control.InAiming);
            if (from > 0f)
                player.transform.position = target.transform.position - player.transform.forward * from;
            Do("key Mouse0");
            Program.Command("release Mouse1");
            Program.Frames(30);
        }

        internal static void AimAt(Component target) =>
            Program.Command(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", target.transform.position.x, target.transform.position.z));

        static Creature Nearest(Player player) =>
            UnityEngine.Object.FindObjectsOfType<Creature>().OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();

        [Fact]
        public void TheKnifeThrownWithTheRightButtonHeldAndALeftClickFliesAndHurtsTheCreature()
        {
            using var home = new TempHome();
            // The knife that lies on the start tile, picked up into the hand, hurts the creature that has come and bitten,
            // swung at it from where it stands (1 to 1.5 m away, their bodies apart).
            (Player player, Creature creature) = TakenToTheBiter("Knife", "W");
            Assert.InRange((creature.transform.position - player.transform.position).magnitude, 1f, 1.5f);
            float health = creature.Health.value;
            for (int swing = 0; swing < 4 && creature.Health.value == health; swing++)
            {
                AimAt(creature);
                Do("key Mouse0");
                Program.Frames(20);
            }
            Assert.True(creature.Health.value < health, "health " + creature.Health.value);

            // Then, thrown, it leaves the hand (its slot on the HUD is empty), goes at the creature and falls past it.
            health = creature.Health.value;
            ThrowAt(creature);
            Assert.Null(player.equipment.EquippedWeapon);
            Assert.DoesNotContain("(Knife)", Screen());
            Assert.True(creature.Health.value < health, "health " + creature.Health.value);
            float reach = (creature.transform.position - player.transform.position).magnitude;
            Assert.Contains(Seen(), l => l.StartsWith("Knife(Clone)") && (At(l) - player.transform.position).magnitude > reach);
        }

        // Walks with a key held until the condition holds.
        static void Walk(string key, Func<bool> until)
        {
            Program.Command("hold " + key);
            NewGameTests.Until(until);
            Program.Command("release " + key);
        }

        // A new game whose player takes the item that lies on the start tile into the hand (walks to it along z with
        // the key and picks it up: the HUD's weapon slot shows it), until the creature has come and bitten.
        static (Player, Creature) TakenToTheBiter(string id, string key)
        {
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            Transform item = UnityEngine.Object.FindObjectsOfType<ItemModel>().Single(m => m.id == id).transform;
            Walk(key, () => Math.Abs(player.transform.position.z - item.position.z) < 0.5f);
            Do("key Space");
            Assert.Equal(id, player.equipment.EquippedWeapon.id);
            Assert.Contains("[BottomFirstWeaponSlot] (" + id + ")", Screen());
            NewGameTests.Until(() => player.Health.value < 100f);
            return (player, Nearest(player));
        }

        // The right button held charges the throw; a left click lets the weapon go at the target.
        static void ThrowAt(Component target)
        {
            Program.Command("hold Mouse1");
            Program.Frames(60);
            AimAt(target);
            Do("key Mouse0");
            Program.Command("release Mouse1");
            Program.Frames(60);
        }

        [Fact]
        public void TheDynamiteThrownBlowsUpAfterItsDelayAndHurtsTheCreatureBesideIt()
        {
            using var home = new TempHome();
            // The throw lights the fuse; it lies burning beside the creature.
            (Player player, Creature creature) = TakenToTheBiter("Dynamite", "S");
            float health = creature.Health.value;
            ThrowAt(creature);
            Assert.Contains(Seen(), l => l.StartsWith("Dynamite(Clone)"));
            Assert.True(creature.Health.value > health - 50f);

            // Eight seconds after the throw it blows up and is gone.
            Program.Frames(8 * 60);
            Assert.DoesNotContain(Seen(), l => l.StartsWith("Dynamite(Clone)"));
            Assert.True(creature.Health.value <= health - 50f, "health " + creature.Health.value);
        }

        [Fact]
        public void TheBowAimedWithTheRightButtonShootsAnArrowThatHurtsTheCreature()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            // The bow and, further on, its arrow, picked up from the start tile.
            foreach (string id in new[] { "Bow", "Arrow" })
            {
                Transform item = UnityEngine.Object.FindObjectsOfType<ItemModel>().Single(m => m.id == id).transform;
                Walk("S", () => player.transform.position.z <= item.position.z + 0.3f);
                Do("key Space");
            }
            Assert.Equal("Bow", player.equipment.EquippedWeapon.id);
            NewGameTests.Until(() => player.Health.value < 100f);
            Creature creature = Nearest(player);
            float health = creature.Health.value;

            // The right button held aims; once the bow is drawn a left click shoots, at point-blank range: the arrow
            // leaves the bow inside the creature's body.
            Shoot(player, creature, 0.5f);

            Assert.True(creature.Health.value < health, "health " + creature.Health.value);
            Assert.Equal("Bow", player.equipment.EquippedWeapon.id);
            Assert.Null(player.equipment.GetItem(ItemType.Arrow));
            Assert.Equal(0, player.Inventory.GetTotalItemCount("Arrow"));
        }

        [Fact]
        public void TheTrapBuiltInTheCreaturesWayCatchesAndHurtsIt()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            player.Inventory.AuthAdd(new Item("Wood", 2));
            player.Inventory.AuthAdd(new Item("Stone", 1));
            // Once a creature has come to bite (the player kept alive: others may come too), the trap is built three
            // metres beyond the player, on its way; armed (3 s after it stands), the player steps three metres past it.
            player.ToggleGodeMode();
            NewGameTests.Until(() => (Nearest(player).transform.position - player.transform.position).magnitude < 2f);
            Creature creature = Nearest(player);
            float health = creature.Health.value;
            Vector3 way = (player.transform.position - creature.transform.position).WithY(0f).normalized;
            Assert.True(player.Buildings.CanBuild("SimpleTrap"));
            player.Buildings.AuthStartBuildingProcess("SimpleTrap", player.transform.position + way * 3f, Quaternion.identity);
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<Trap>() != null);
            Assert.Contains(Seen(), l => l.StartsWith("SimpleTrap(Clone)"));
            Program.Frames(4 * 60);
            player.transform.position += way * 6f;

            // The creature follows, walks in: caught, it bleeds, and the sprung trap goes.
            NewGameTests.Until(() => creature.Health.value < health - 20f);
            Program.Frames(4 * 60);
            Assert.DoesNotContain(Seen(), l => l.StartsWith("SimpleTrap(Clone)"));
        }
    }
}
