// The sign, a building of the build menu (host/Buildables.cs): the popup that shows its text when the mouse is over it,
// and its window (WindowType.Sign), whose field writes the text as the building's custom name.
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class SignObjects
    {
        // The sign's popup: its text over it when the mouse rests on it.
        public static void Register(NetIdentity sign) => sign.gameObject.AddComponent<SignPopup>();

        // The sign's window: its title, the text's field, the letters left and the OK button.
        public static MovementableSimpleWindow Window()
        {
            var window = Windows.Window<ObjectWindow>("SignWindow");
            window.gameObject.AddComponent<SignWindow>();
            MenuScenes.Label(window.transform, "Title", "Building:Sign");
            return Windows.Finish(window);
        }
    }
}
