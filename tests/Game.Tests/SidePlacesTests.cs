using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Side places and devices as a player meets them: the sign of the build menu, S16's hologram, S11's teleport terminal
    // and the door's progress panel, S8's vent.
    public class SidePlacesTests
    {
        // A sign from the build menu: its window writes its text, which shows over it when the mouse rests on it, while its
        // title stays "Sign" (not its custom name, as other buildings show).
        [Fact]
        public void BuildsASignAndWritesItsText()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna(("Wood", 1));
            Building sign = CraftTests.BuildFromMenu<Building>(player, "Sign", -1f);
            Until(() => sign.GetComponent<BuildingUsable>().IsEnabled);
            // The player stands north of it, out of the way of the camera's view of it.
            SideQuestTests2.UseAt(player, sign, -1.5f);
            Until(() => Shown("SignWindow(Clone)"));
            Do("dclick InputFieldSelectable");
            Do("type Go east");
            Do("key Return");
            Do("dclick OkButton");
            Until(() => sign.CustomName == "Go east");
            CraftTests.CameraFollows();
            Do(System.FormattableString.Invariant($"aim {sign.transform.position.x} {sign.transform.position.z}"));
            string screen = Screen();
            Assert.Contains("Go east", screen);
            Assert.Contains("SIGN", screen);
        }
    }
}
