// Stand-in for Steamworks.NET: SteamController (no controller is connected through Steam).
namespace Steamworks
{
    public static class SteamController
    {
        // Steam gives the handle 0 for a gamepad index with no controller behind it.
        public static ControllerHandle_t GetControllerForGamepadIndex(int nIndex)
        {
            return new ControllerHandle_t(0);
        }

        public static ESteamInputType GetInputTypeForHandle(ControllerHandle_t controllerHandle)
        {
            return ESteamInputType.k_ESteamInputType_Unknown;
        }
    }
}
