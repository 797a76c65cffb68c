using System;
using System.Globalization;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The creatures of the quests' places, met where the world places them: each hunts the player with its own states
    // and dies with its drops and what its death counts.
    public class MoreCreaturesTests
    {
        // A new game whose player (kept alive) is taken to the tile that generation placed by its id, at the offset.
        static Player NewGameAt(string tileId, Vector3 offset)
        {
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            player.ToggleGodeMode();
            player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId(tileId)) + offset;
            return player;
        }

        // Hits the creature with the hand until it dies, closing in when it is out of reach.
        internal static void Kill(Player player, Creature creature)
        {
            for (int i = 0; i < 600 && !creature.Dead; i++)
            {
                Vector3 target = creature.transform.position;
                if ((target - player.transform.position).magnitude > 1.8f)
                {
                    FightTests.StepTowards(player.transform.position, target);
                    continue;
                }
                FightTests.AimAt(creature);
                Do("key Mouse0");
                Program.Frames(20);
            }
            Assert.True(creature.Dead);
        }

        static bool Seen(string name, Vector3 near, float within) =>
            Look().Split('\n').Select(l => l.Trim()).Any(l => l.StartsWith(name) && (FightTests.At(l) - near).magnitude < within);

        [Fact]
        public void TheYetiOfTheLairRoarsDownRocksAndDiesForTheBeastsQuest()
        {
            using var home = new TempHome();
            Player player = NewGameAt("SideQuest-13", new Vector3(0f, 0f, 4f));
            // Seen, it makes the player think; it hunts, and kept at a distance (the player, south of it, steps south when
            // it comes near and back towards where it stood, in its sight) it roars (rocks fall around the player) and
            // rages (its body reddens).
            NewGameTests.Until(() => Screen().Contains("Is that... a yeti?"));
            Assert.Contains("Is that... a yeti?", Screen());
            YetiCreature yeti = UnityEngine.Object.FindObjectOfType<YetiCreature>();
            Renderer body = yeti.GetComponentInChildren<Renderer>();
            Vector3 stood = player.transform.position;
            bool rocks = false, red = false;
            for (int i = 0; i < 200 && !(rocks && red); i++)
            {
                Vector3 at = player.transform.position;
                if ((yeti.transform.position - at).magnitude < 3f)
                    FightTests.StepTowards(stood, stood + Vector3.back, 40);
                else if ((stood - at).magnitude > 6f)
                    FightTests.StepTowards(at, stood, 20);
                else
                    Program.Frames(20);
                rocks |= Seen("YetiRock(Clone)", player.transform.position, 20f);
                red |= body.material.color == new Color(1f, 0.5f, 0.5f);
            }
            Assert.True(rocks);
            Assert.True(red);

            Kill(player, yeti);
            Vector3 died = yeti.transform.position;
            Program.Frames(60);
            Assert.True(Seen("RawMeat(Clone)", died, 3f));
            Assert.True(player.Locator.QuestSystem.IsTaskCompleted("S13LairOfBeast", "S13KillTheBeast"));
        }

        // The Yeti guards its lair: lured over 10 m from its post, it is back there at once (nothing on layer 10, the
        // stand-in's Usable, lies within 60 m of the lair). Its jump lands on the player with a stun.
        [Fact]
        public void TheYetisJumpLandsWithAStunAndItKeepsToItsLair()
        {
            using var home = new TempHome();
            // 8 m before it, in its view: it jumps on the player, whose HUD shows the stun; the player can't walk.
            Player player = NewGameAt("SideQuest-13", new Vector3(0f, 0f, 18f));
            Vector3 post = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-13")) + new Vector3(0f, 0f, 10f);
            NewGameTests.Until(() => Screen().Contains("(Stunning)"));
            Assert.Contains("(Stunning)", Screen());
            Vector3 at = player.transform.position;
            FightTests.StepTowards(at, at + new Vector3(0f, 0f, 5f), 30);
            Assert.True((player.transform.position - at).magnitude < 0.1f);

            // The stun over, the player walks away whenever it comes near; it follows beyond 10 m, then is at its post.
            Program.Frames(180);
            YetiCreature yeti = UnityEngine.Object.FindObjectOfType<YetiCreature>();
            bool lured = false, back = false;
            for (int i = 0; i < 600 && !back; i++)
            {
                if ((yeti.transform.position - player.transform.position).magnitude < 5f)
                    FightTests.StepTowards(player.transform.position, player.transform.position + new Vector3(0f, 0f, 5f), 5);
                else
                    Program.Frames(1);
                float fromPost = (yeti.transform.position - post).magnitude;
                lured |= fromPost > 10f;
                back = lured && fromPost < 1f;
            }
            Assert.True(back);
        }

        [Fact]
        public void TheWendigoWokenAtItsAltarIsDrivenOffByTheTorchAndItsCrystalsGoBack()
        {
            using var home = new TempHome();
            Player player = NewGameAt("SideQuest-15", new Vector3(0f, 0f, 0f));
            QuestSystem quests = player.Locator.QuestSystem;
            NewGameTests.Until(() => UnityEngine.Object.FindObjectsOfType<ItemModel>().Any(m => m.id == "Torch"));
            Program.Frames(30);
            // Come to the place, the player hears its voice; the basement's generator restarts and powers the door's panel.
            Assert.Contains("What was that scream?", Screen());
            var generator = UnityEngine.Object.FindObjectOfType<NetObjects.WendigoBasementGenerator>();
            SideQuestTests2.UseAt(player, generator);
            Assert.Equal("Restarted", generator.State.Id);
            // The security post's map, used, opens the place on the player's map.
            MapController map = player.Locator.ObjectCreator.MapController;
            var place = player.Locator.World.GetIndexByTileId("SideQuest-15");
            Assert.False(map.IsTileOpenedForPlayer(player.uid, place));
            SideQuestTests2.UseAt(player, UnityEngine.Object.FindObjectOfType<NetObjects.WendigoTileOpener>());
            NewGameTests.Until(() => map.IsTileOpenedForPlayer(player.uid, place));
            Assert.True(map.IsTileOpenedForPlayer(player.uid, place));
            SideQuestTests2.UseAt(player, UnityEngine.Object.FindObjectsOfType<ItemModel>().First(m => m.id == "Torch"));
            Assert.Equal("Torch", player.equipment.EquippedWeapon.id);

            // The altar, used, wakes the Wendigo beyond it; the torch's fire drives it off: the fight's step is done and
            // it goes.
            SideQuestTests2.UseAt(player, UnityEngine.Object.FindObjectsOfType<NetObjects.CustomEventNotifier>().Single(n => n.name == "WendigoAltar"));
            Assert.True(quests.IsTaskCompleted("S15Wendigo", "S15FindTheAltar"));
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<WendigoCreature>() != null);
            WendigoCreature wendigo = UnityEngine.Object.FindObjectOfType<WendigoCreature>();
            for (int i = 0; i < 600 && !wendigo.HasEffect("WendigoFire"); i++)
            {
                Vector3 target = wendigo.transform.position;
                if ((target - player.transform.position).magnitude > 1.8f)
                {
                    FightTests.StepTowards(player.transform.position, target);
                    continue;
                }
                FightTests.AimAt(wendigo);
                Do("key Mouse0");
                Program.Frames(20);
            }
            Assert.True(wendigo.GetComponent<Animator>().GetBool("IsBurning"));
            Program.Frames(7 * 60);
            Assert.True(quests.IsTaskCompleted("S15Wendigo", "FightWendigo1"));
            Assert.True(wendigo == null);

            // Its three crystals show about the place; each picked up is a step, the last one a thought.
            foreach (var crystal in UnityEngine.Object.FindObjectsOfType<SimpleTileWendigoCrystal>())
                SideQuestTests2.UseAt(player, crystal);
            Assert.True(quests.IsTaskCompleted("S15Wendigo", "FindCrystal3"));
            Assert.Contains("That was the last crystal", Screen());
            // Brought back to the arena's crystals, they end the quest.
            foreach (var crystal in UnityEngine.Object.FindObjectsOfType<ArenaWendigoCrystal>())
                SideQuestTests2.UseAt(player, crystal);
            Program.Frames(60);
            Assert.True(quests.IsQuestCompleted("S15Wendigo"));
        }

        [Fact]
        public void TheSchoolBellCallsItsZombiesToTheYard()
        {
            using var home = new TempHome();
            Player player = NewGameAt("School-1", new Vector3(0f, 0f, 0f));
            NewGameTests.Until(() => UnityEngine.Object.FindObjectsOfType<Creature>().Count(z => z.id == "Mutant") == 2);
            Program.Frames(30);
            Func<Creature> nearest = () => UnityEngine.Object.FindObjectsOfType<Creature>().Where(z => z.id == "Mutant")
                .OrderBy(z => (z.transform.position - player.transform.position).sqrMagnitude).First();

            // The bell, rung, gives its item and a thought, and calls the school's zombies to its yard.
            SideQuestTests2.UseAt(player, UnityEngine.Object.FindObjectOfType<NetObjects.SomethingUsableInSchool>());
            Assert.True(player.Locator.QuestSystem.ConsumeQuestItem("SchoolBell"));
            Assert.Contains("The school bell is still ringing.", Screen());
            for (int i = 0; i < 3 && (nearest().transform.position - player.transform.position).magnitude > 8f; i++)
                NewGameTests.Until(() => (nearest().transform.position - player.transform.position).magnitude < 8f);
            Creature zombie = nearest();
            Assert.True((zombie.transform.position - player.transform.position).magnitude < 8f);

            Kill(player, zombie);
            Vector3 died = zombie.transform.position;
            Program.Frames(60);
            Assert.True(Seen("RawMeat(Clone)", died, 3f));
        }

        [Fact]
        public void TheHubsMutantThrowsABlobThatBurstsIntoCrabs()
        {
            using var home = new TempHome();
            Player player = NewGameAt("HubYard-1", new Vector3(0f, 0f, 0f));
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<HubMutantCreature>() != null);
            HubMutantCreature mutant = UnityEngine.Object.FindObjectOfType<HubMutantCreature>();
            Func<int> crabs = () => UnityEngine.Object.FindObjectsOfType<Creature>().Count(c => c.id == Creatures.Crab && (c.transform.position - mutant.transform.position).magnitude < 15f);
            int before = crabs();
            // Eight seconds into its hunt it throws a blob, which bursts where it lands into two crabs.
            bool thrown = false;
            for (int i = 0; i < 3 && !thrown; i++)
                NewGameTests.Until(() => thrown = Look().Contains("HubMutantBlob(Clone)"));
            Assert.True(thrown);
            NewGameTests.Until(() => crabs() >= before + 2);
            Assert.Equal(before + 2, crabs());
            Kill(player, mutant);
        }

        // The ruins' creatures, each met at its corner: the ghost and the Frostguy come to bite the player; the explosive
        // mutant blows up by the player that it hunts (the blast's effect on the HUD; met last, as its blast may kill the
        // others that came).
        [Fact]
        public void TheRuinsCreaturesHuntEachInItsOwnWay()
        {
            using var home = new TempHome();
            Player player = NewGameAt("Ruins-1", new Vector3(0f, 0f, 0f));
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<NetObjects.ExplosiveMutantCreature>() != null
                && UnityEngine.Object.FindObjectOfType<NetObjects.GhostCreature>() != null && UnityEngine.Object.FindObjectOfType<FrostguyCreature>() != null);
            var ghost = UnityEngine.Object.FindObjectOfType<NetObjects.GhostCreature>();
            var frostguy = UnityEngine.Object.FindObjectOfType<FrostguyCreature>();
            var mutant = UnityEngine.Object.FindObjectOfType<NetObjects.ExplosiveMutantCreature>();
            foreach (Creature creature in new Creature[] { ghost, frostguy })
            {
                player.transform.position = creature.transform.position + new Vector3(0f, 0f, -8f);
                NewGameTests.Until(() => (creature.transform.position - player.transform.position).magnitude < 3f);
                Assert.True((creature.transform.position - player.transform.position).magnitude < 3f, creature.id);
            }

            player.transform.position = mutant.transform.position + new Vector3(0f, 0f, 10f);
            NewGameTests.Until(() => mutant.Dead);
            Assert.True(mutant.Dead);
            Assert.Contains("(ExplosionMutantBlast)", Screen());
        }

        [Fact]
        public void IsaacWokenByAnItemDroppedOnHisStairsClimbsOverToThePlayer()
        {
            using var home = new TempHome();
            Player player = NewGameAt("IsaacStairs-1", new Vector3(0f, 0f, 2f));
            NewGameTests.Until(() => Isaac.Instance != null && Isaac.Instance.isActiveAndEnabled);
            Program.Frames(30);
            var giant = Isaac.Instance.GetComponent<Creature>();
            Assert.False(giant.enabled);
            Assert.DoesNotContain("Someone else is alive out here!", Screen());

            // The energy bar dropped on the step wakes him; he climbs over and meets the player.
            int slot = Enumerable.Range(0, 8).First(i => player.Inventory.GetItem(i)?.id == "EnergyBar") + 1;
            Do("key Alpha" + slot);
            Do("key T");
            NewGameTests.Until(() => giant.enabled);
            Assert.True(giant.enabled);
            Assert.Equal(0, player.Inventory.GetTotalItemCount("EnergyBar"));
            Assert.DoesNotContain("EnergyBar(Clone)", Look());
            NewGameTests.Until(() => Screen().Contains("Someone else is alive out here!"));
            Assert.Contains("Someone else is alive out here!", Screen());
        }
    }
}
