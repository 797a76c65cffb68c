using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The hub's training dummy, played through the start's input: hit with the hand, it shows the hit's experience and
    // stands on.
    public class DummyTests
    {
        [Fact]
        public void TheHubsDummyHitGivesAttackExperienceAndKeepsItsHealth()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            player.ToggleGodeMode();
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            // The player goes to the hub, beside the dummy by its rooms' panels.
            player.transform.position = new Vector3(759f, 0f, 619.8f);
            NewGameTests.Until(() => Object.FindObjectsOfType<Dummy>().Length > 0);
            Dummy dummy = Object.FindObjectsOfType<Dummy>().Single();
            Assert.Contains(Look().Split('\n'), l => l.Trim().StartsWith("Dummy(Clone)"));
            float attack = player.Experience.Get(ExperienceType.Attack).Value;

            NewGameTests.Until(() =>
            {
                FightTests.AimAt(dummy);
                Do("key Mouse0");
                Program.Frames(60);
                return player.Experience.Get(ExperienceType.Attack).Value > attack;
            });
            Assert.True(player.Experience.Get(ExperienceType.Attack).Value > attack);
            Assert.Contains("experience", Screen());
            Assert.False(dummy.Dead);
        }
    }
}
