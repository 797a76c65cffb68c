using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The kills that the achievements count: the player's hit is applied at once where its client owns the creature (the
    // host's own, in a game of one), so the hand's last blow sees it dead and counts it.
    public class KillAchievementTests
    {
        [Fact]
        public void AWolfKilledWithTheHandCountsForTheWolvesAndTheAnimals()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            player.ToggleGodeMode();
            // The creatures about go; a wolf of zone 0 comes beside the player.
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            NewGameTests.Until(() => Object.FindObjectsOfType<Creature>().Length == 0);
            player.Locator.ObjectCreator.RequestCreateWithPosition(Creatures.Wolf, player.transform.position + new Vector3(2f, 0f, 0f), Quaternion.identity, null);
            NewGameTests.Until(() => Object.FindObjectsOfType<Creature>().Any(c => c.id == Creatures.Wolf));
            Creature wolf = Object.FindObjectsOfType<Creature>().Single(c => c.id == Creatures.Wolf);

            MoreCreaturesTests.Kill(player, wolf);
            Assert.Equal(1, player.SteamAchievements.Data.WolfsKilled);
            Assert.Equal(1, player.SteamAchievements.Data.AnimalsKilled);
        }
    }
}
