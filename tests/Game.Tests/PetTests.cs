using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The pets, played through the start's input: berries dropped beside a deer tame it as meat tames the wolf; the
    // pet shows on the minimap; the sleigh kit of the home tile dragged onto the tamed deer builds the sleigh that the
    // deer pulls.
    public class PetTests
    {
        [Fact]
        public void TheSleighKitOnATamedDeerBuildsTheSleighThatFollowsIt()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            int berries = InventoryTests.PickUp(player, PetObjects.DeerBait);
            player.ToggleGodeMode();
            // The start tile's creature is gone: it would come and bite.
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            // The kit lies on the home tile: the player goes near it and takes it.
            Vector3 kit = Object.FindObjectsOfType<ItemModel>().Single(m => m.id == PetObjects.SleighCreator).transform.position;
            player.transform.position = kit + new Vector3(-3f, 0f, -3f);
            InventoryTests.PickUp(player, PetObjects.SleighCreator);
            // The berries dropped, and a deer of zone 1 beside them: it eats them and is friendly for a while.
            Do("key Alpha" + berries);
            Do("key T");
            Program.Frames(30);
            Assert.Contains(player.Locator.World.WorldData.zones[1].creatures, c => c.id == PetObjects.Deer);
            Vector3 bait = Object.FindObjectsOfType<ItemModel>().Single(m => m.id == PetObjects.DeerBait && m.transform.position.z > 650f).transform.position;
            player.Locator.ObjectCreator.RequestCreateWithPosition(PetObjects.Deer, bait + new Vector3(1f, 0f, 0f), Quaternion.identity, null);
            NewGameTests.Until(() => Object.FindObjectsOfType<Creature>().Any(c => c.id == PetObjects.Deer));
            Creature deer = Object.FindObjectsOfType<Creature>().Single(c => c.id == PetObjects.Deer);
            NewGameTests.Until(() => Screen().Contains("[DomesticateButton(Clone)]"));
            for (int i = 0; i < 20 && (deer.transform.position - player.transform.position).magnitude > 1.8f; i++)
                FightTests.StepTowards(player.transform.position, deer.transform.position);
            NewGameTests.Until(() => Screen().Contains("[DomesticateButton(Clone)] (Tame)"));
            Do("click DomesticateButton(Clone)");
            Do("dclick InputFieldSelectable");
            Do("type Dasher");
            Do("key Return");
            Do("dclick OkButton");
            Assert.Equal(player.UID, deer.OwnerUID);

            // Standing by its owner, the tamed deer under the mouse is the player's usable: the kit dragged onto it builds
            // the sleigh, which follows the deer as the deer follows its owner.
            NewGameTests.Until(() =>
            {
                Vector3 at = deer.transform.position;
                Program.Frames(30);
                FightTests.AimAt(deer);
                return deer.transform.position == at && player.ActiveUsable is DeerSleighCreator;
            });
            Do("drag " + FetchQuestTests.Slot("(" + PetObjects.SleighCreator + ")") + " Deer(Clone)");
            NewGameTests.Until(() => deer.HasFollower && deer.Follower != null);
            CreatureDirectFollower sleigh = deer.Follower;
            Assert.Contains(Look().Split('\n'), l => l.Trim().StartsWith("Sleigh(Clone)"));
            // The player walks off east; the deer follows it, and the sleigh the deer.
            float from = sleigh.transform.position.x;
            Program.Command("hold D");
            NewGameTests.Until(() => player.transform.position.x > from + 20f);
            Program.Command("release D");
            NewGameTests.Until(() => sleigh.transform.position.x > from + 10f);
            Assert.True(sleigh.transform.position.x > from + 10f && (sleigh.transform.position - deer.transform.position).magnitude < 5f);
            // The pet that moved has its mark on the minimap.
            Assert.Contains("ID: DomesticatedCreature", Screen());
        }
    }
}
