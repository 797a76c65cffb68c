// Stand-in for the Unity engine's Screen and Cursor: they hold the values they are given.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        static Resolution s_Current = new Resolution { width = 1920, height = 1080 };

        public static int width => s_Current.width;

        public static int height => s_Current.height;

        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution => s_Current;

        // The modes the display offers: here only the current one, unless the start sets others.
        public static Resolution[] resolutions { get; set; } = { s_Current };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Current = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        static Texture2D s_Texture;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => s_Texture = texture;
    }
}
