// The HUD's remaining parts: the tinkering controller, whose Back or right action cancels a running search
// (a snow pile's), the camera's drunk effect (off until an effect's "Drunk" action turns it on) and the black screen
// that covers the world while the client director is not ready (WindowType.BlackScreen_ClientDirector). Their art is
// missing.
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class HudParts
    {
        // Binds Back and the right action to cancel a tinkering while one runs.
        public static PlayerUIBehaviour Tinkering(Transform uiRoot) => Obj("TinkeringUI", uiRoot).AddComponent<TinkeringUIController>();

        // The camera's distortion, off until turned on; it turns itself off 20 s later.
        public static void DrunkEffect(GameObject camera)
        {
            var drunk = camera.AddComponent<global::DrunkEffect>();
            drunk.mat = new Material((Shader)null) { name = "Drunk" };
            drunk.enabled = false;
        }

        // The black screen while the tiles around the player are not all there.
        public static MovementableSimpleWindow ClientDirectorBlackScreen()
        {
            GameObject go = EngineLoop.NewPrefab("ClientDirectorBlackScreen");
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
            go.AddComponent<BrandNewUI.ClientDirectorBlackScreen>();
            FillTree(go);
            return go.GetComponent<MovementableSimpleWindow>();
        }
    }
}
