// Stand-in for the Unity engine's LayerMask. The project's layer table (TagManager) is not here: the names
// are Unity's built-in layers and, from layer 8 on, the layers the game's code names.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Enemy", "Usable", "Building", "Trap", "Resource", "Obstacle", "QuestUsable",
            "Underground", "Ground", "Terrain", "PlayerOverview", "", "", "", "",
            "", "", "", "", "", "", "", "",
        };

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            return System.Array.IndexOf(layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }
}
