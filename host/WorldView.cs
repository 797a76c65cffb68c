// The world as the user sees it, since nothing draws it: `look` prints the player's position and the objects around
// it; `aim` puts the mouse on the screen point of a world point, through the game's camera.
using System;
using System.Globalization;
using System.Linq;
using BrandNewUI;
using UnityEngine;

namespace Host
{
    public static class WorldView
    {
        // How far `look` sees: a few tiles of the world (a tile is 50 units wide).
        const float LookRange = 100f;

        // The player that the camera follows, or null before one is spawned.
        static Player LocalPlayer => CameraMovement.instance != null ? CameraMovement.instance.Player : null;

        // The player's position, then each active object near it that has a collider or a game component (and is not
        // part of such an object): its name, position and, where it has one, its health.
        public static void Look()
        {
            Player player = LocalPlayer;
            if (player == null)
            {
                Console.WriteLine("no player in the world");
                return;
            }
            Vector3 centre = player.transform.position;
            Console.WriteLine("player " + player.name + " at " + Format(centre));
            Items.LookInHand(player);
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject))
            {
                if (go == player.gameObject || go.transform is RectTransform || (go.transform.position - centre).magnitude > LookRange
                    || !Seen(go.transform) || PartOfSeen(go.transform.parent))
                    continue;
                IObjectModel model = go.GetComponent<IObjectModel>();
                string health = model != null && model.Health != null ? " health " + Number(model.Health.value) : "";
                // The name shown over it (a pet's).
                TextMesh shown = go.GetComponentInChildren<TextMesh>();
                string name = shown != null ? " \"" + shown.text + "\"" : "";
                Console.WriteLine("  " + go.name + " at " + Format(go.transform.position) + health + name);
            }
        }

        static bool Seen(Transform t) =>
            t.GetComponent<Collider>() != null || t.GetComponents<MonoBehaviour>().Any(c => c != null && c.GetType().Assembly == typeof(Player).Assembly);

        static bool PartOfSeen(Transform t)
        {
            for (; t != null; t = t.parent)
                if (Seen(t))
                    return true;
            return false;
        }

        // Puts the mouse on the screen point of the world point (x, ground, z) as the game's camera sees it.
        public static bool Aim(string x, string z)
        {
            if (!float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float wx)
                || !float.TryParse(z, NumberStyles.Float, CultureInfo.InvariantCulture, out float wz))
            {
                Console.WriteLine("aim takes two numbers: x z");
                return false;
            }
            Camera camera = Camera.main;
            if (camera == null)
            {
                Console.WriteLine("no camera");
                return false;
            }
            float ground = LocalPlayer != null ? LocalPlayer.transform.position.y : 0f;
            Input.MoveMouse(camera.WorldToScreenPoint(new Vector3(wx, ground, wz)));
            Program.PointerMoves();
            return true;
        }

        static string Format(Vector3 v) => "(" + Number(v.x) + ", " + Number(v.y) + ", " + Number(v.z) + ")";

        static string Number(float f) => f.ToString("0.#", CultureInfo.InvariantCulture);
    }
}
