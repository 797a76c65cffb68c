using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The creature's panel, played through the start's input: the raw meat dropped beside a wolf is its bait (it eats it
    // and is friendly for a while, the panel shows the tame button; a click tames it, the taming window names it, the
    // mouse over it shows the name, and the tamed wolf follows its owner, also once a crab that bit the owner is gone);
    // Mouse2 locks the player's target on the creature that comes and bites.
    public class CreaturePanelTests
    {
        static Creature Biter(Player player)
        {
            NewGameTests.Until(() => player.Health.value < 100f);
            return Object.FindObjectsOfType<Creature>().OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();
        }

        [Fact]
        public void TheWolfEatsTheDroppedMeatAndItsTameButtonMakesItANamedPetThatFollows()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            int slot = InventoryTests.PickUp(player, "RawMeat");
            // The player is kept alive (god mode, as the developer console gives it) and goes to the tile's empty corner,
            // away from the start tile's creature that hunts it.
            player.ToggleGodeMode();
            player.transform.position = new Vector3(645f, 0f, 605f);
            // The creatures about go (a second wolf was seen to fight this one and leave its meat beside the bait).
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            // A wolf of zone 0 (the start tile's creature is a crab or a wolf, by the zone's chances) beside the player.
            Assert.Contains(player.Locator.World.WorldData.zones[0].creatures, c => c.id == Creatures.Wolf);
            // Meat (a killed creature's) lies out of the wolf's reach, on the player's other side: nearer meat still comes first.
            player.Locator.ObjectCreator.RequestCreateWithPosition("RawMeat", player.transform.position + new Vector3(-1.8f, 0f, 0f), Quaternion.identity, null);
            NewGameTests.Until(() => Look().Contains("RawMeat(Clone)"));
            player.Locator.ObjectCreator.RequestCreateWithPosition(Creatures.Wolf, player.transform.position + new Vector3(2f, 0f, 0f), Quaternion.identity, null);
            NewGameTests.Until(() => Object.FindObjectsOfType<Creature>().Any(c => c.id == Creatures.Wolf && (c.transform.position - player.transform.position).magnitude < 1.5f));

            // The meat dropped before the player, who faces the wolf (the mouse on it): the wolf eats it within its reach,
            // and friendly now it offers the tame button.
            Creature near = Object.FindObjectsOfType<Creature>().Where(c => c.id == Creatures.Wolf).OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();
            NewGameTests.Until(() =>
            {
                FightTests.AimAt(near);
                return Vector3.Dot(player.transform.forward, (near.transform.position - player.transform.position).normalized) > 0.8f;
            });
            Do("key Alpha" + slot);
            Do("key T");
            NewGameTests.Until(() => Screen().Contains("[DomesticateButton(Clone)]"));
            // The wolf is friendly once it has eaten; the meat it ate goes over the network a little later.
            NewGameTests.Until(() => Look().Split('\n').Count(l => l.Contains("RawMeat(Clone)")) == 1);
            Assert.Single(Look().Split('\n'), l => l.Contains("RawMeat(Clone)"));
            // The wolf that ate it (the start tile's creature may be a wolf too): the one whose panel offers the button.
            var wolf = (Creature)typeof(BrandNewUI.DomesticateButton).GetField("m_Creature", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Object.FindObjectsOfType<Transform>().First(t => t.name == "DomesticateButton(Clone)").GetComponent<BrandNewUI.DomesticateButton>());
            Assert.Equal(Creatures.Wolf, wolf.id);
            for (int i = 0; i < 20 && (wolf.transform.position - player.transform.position).magnitude > 1.8f; i++)
                FightTests.StepTowards(player.transform.position, wolf.transform.position);
            NewGameTests.Until(() => Screen().Contains("[DomesticateButton(Clone)] (Tame)"));
            Assert.Contains("[DomesticateButton(Clone)] (Tame)", Screen());

            // A click tames it: it is the player's, it starves now (full to begin with); the taming window names it, and
            // the mouse over it shows the name.
            Do("click DomesticateButton(Clone)");
            Assert.Equal(player.UID, wolf.OwnerUID);
            Assert.Contains(wolf.Effects, e => e.Id == "Starvation");
            Assert.True(wolf.Satiety.value > 99f, "satiety " + wolf.Satiety.value);
            Assert.Contains(player.Effects, e => e.Id == "DomesticateCreature");
            Assert.Contains("[OkButton] OK", Screen());
            Do("dclick InputFieldSelectable");
            Do("type Pincer");
            Do("key Return");
            Do("dclick OkButton");
            Assert.Equal("Pincer", player.Creatures.Name);
            Assert.DoesNotContain("[OkButton] OK", Screen());
            NewGameTests.Until(() =>
            {
                FightTests.AimAt(wolf);
                return Look().Contains("\"Pincer\"");
            });
            Assert.Contains(Look().Split('\n'), l => l.Contains("Wolf(Clone)") && l.EndsWith("\"Pincer\""));

            // The player walks off east; the wolf follows. Then a crab bites the owner and is destroyed (as a creature of
            // a tile left behind is): the pet still follows, north twice.
            for (int leg = 0; leg < 3; leg++)
            {
                if (leg == 1)
                {
                    player.Locator.ObjectCreator.RequestCreateWithPosition(Creatures.Crab, player.transform.position + new Vector3(0f, 0f, -4f), Quaternion.identity, null);
                    Creature crab = null;
                    NewGameTests.Until(() => (crab = player.LastEnemies.Select(e => e.Key.AsReference() as Creature).FirstOrDefault(c => c?.id == Creatures.Crab)) != null);
                    crab.LocalClient.RequestDelete(crab.UID, null, true);
                    NewGameTests.Until(() => crab == null);
                }
                Vector3 from = player.transform.position;
                string key = leg == 0 ? "D" : "W";
                Program.Command("hold " + key);
                NewGameTests.Until(() => (player.transform.position - from).magnitude > 20f);
                Program.Command("release " + key);
                NewGameTests.Until(() => (wolf.transform.position - player.transform.position).magnitude < 6f);
                Assert.True((wolf.transform.position - player.transform.position).magnitude < 6f);
            }
        }

        [Fact]
        public void Mouse2LocksTheTargetOnTheCreatureInViewAndUnlocksIt()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            Creature creature = Biter(player);

            Do("key Mouse2");
            Assert.Same(creature, player.TargetLockController.CurrentCreature);
            Assert.Contains("(LockOn)", Screen());
            // Its mark pops in to its full size.
            Program.Frames(60);
            Assert.Equal(Vector2.one, (Vector2)Object.FindObjectsOfType<LockOnIcon>().Single().transform.localScale);
            Do("key Mouse2");
            Assert.False(player.TargetLockController.LockedOn);
            Assert.DoesNotContain("(LockOn)", Screen());
        }
    }
}
