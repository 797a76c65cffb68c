// Stand-in for the Unity engine's lighting and render settings (Light, RenderSettings, QualitySettings,
// Projector, ShaderVariantCollection, Graphics and their enums). Nothing is lit or drawn: they keep the values
// they are given.
namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2,
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3,
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public LightRenderMode renderMode { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        static int s_QualityLevel;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => s_QualityLevel;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_QualityLevel = index;
    }

    public class Projector : Behaviour
    {
        public float orthographicSize { get; set; } = 10f;
    }

    public class ShaderVariantCollection : Object
    {
        // No shaders are compiled here, so there is nothing to warm up.
        public void WarmUp() { }
    }

    public static class Graphics
    {
        // Nothing is rendered, so there is nothing to copy.
        public static void Blit(Texture source, RenderTexture dest) { }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }
}
