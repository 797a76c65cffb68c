using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The creature's panel over the crab that comes and bites, played through the start's input: the raw meat dropped
    // beside it is its bait (it eats it and is friendly for a while, the panel shows the tame button; a click tames it,
    // the taming window names it, and the tamed crab follows its owner); Mouse2 locks the player's target on it.
    public class CreaturePanelTests
    {
        static Creature Biter(Player player)
        {
            NewGameTests.Until(() => player.Health.value < 100f);
            return Object.FindObjectsOfType<Creature>().OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();
        }

        [Fact]
        public void TheCrabEatsTheDroppedMeatAndItsTameButtonMakesItAPetThatIsNamedAndFollows()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            int slot = InventoryTests.PickUp(player, "RawMeat");
            Creature crab = Biter(player);

            // The meat dropped at the player's feet: the crab eats it, and friendly now it offers the tame button.
            Do("key Alpha" + slot);
            Do("key T");
            NewGameTests.Until(() => Screen().Contains("[DomesticateButton(Clone)]"));
            Assert.DoesNotContain("RawMeat(Clone)", Look());
            for (int i = 0; i < 20 && (crab.transform.position - player.transform.position).magnitude > 1.8f; i++)
                FightTests.StepTowards(player.transform.position, crab.transform.position);
            NewGameTests.Until(() => Screen().Contains("[DomesticateButton(Clone)] (Tame)"));
            Assert.Contains("[DomesticateButton(Clone)] (Tame)", Screen());

            // A click tames it: it is the player's, it starves now (full to begin with); the taming window names it.
            Do("click DomesticateButton(Clone)");
            Assert.Equal(player.UID, crab.OwnerUID);
            Assert.Contains(crab.Effects, e => e.Id == "Starvation");
            Assert.True(crab.Satiety.value > 99f, "satiety " + crab.Satiety.value);
            Assert.Contains(player.Effects, e => e.Id == "DomesticateCreature");
            Assert.Contains("[OkButton] OK", Screen());
            Do("dclick InputFieldSelectable");
            Do("type Pincer");
            Do("key Return");
            Do("dclick OkButton");
            Assert.Equal("Pincer", player.Creatures.Name);
            Assert.DoesNotContain("[OkButton] OK", Screen());

            // The player walks off east; the crab follows.
            float from = player.transform.position.x;
            Program.Command("hold D");
            NewGameTests.Until(() => player.transform.position.x > from + 15f);
            Program.Command("release D");
            NewGameTests.Until(() => (crab.transform.position - player.transform.position).magnitude < 6f);
            Assert.True((crab.transform.position - player.transform.position).magnitude < 6f);
        }

        [Fact]
        public void Mouse2LocksTheTargetOnTheCrabInViewAndUnlocksIt()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            Creature crab = Biter(player);

            Do("key Mouse2");
            Assert.Same(crab, player.TargetLockController.CurrentCreature);
            Assert.Contains("(LockOn)", Screen());
            Do("key Mouse2");
            Assert.False(player.TargetLockController.LockedOn);
            Assert.DoesNotContain("(LockOn)", Screen());
        }
    }
}
