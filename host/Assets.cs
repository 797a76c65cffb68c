// The assets that the engine would have loaded into the game's statics before the first scene, read from the data
// folder that Resources.Load reads; and the save folder that the main screen reads.
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static class Assets
    {
        public static Object PrefabStorage { get; private set; }

        public static void Load()
        {
            PrefabStorage = Asset("PrefabStorage", "Data/PrefabStorage");
            SceneBuilder.SetStatic("PrefabStorage", "instance", PrefabStorage);
            SceneBuilder.SetStatic("SkillSystem", "Instance", Asset("SkillSystem", "Data/Skills"));
            SceneBuilder.SetStatic("AchievementData", "Instance", Asset("AchievementData", "Data/AchievementData"));
            SceneBuilder.SetStatic("AudioAssets", "instance", Asset("AudioAssets", "Data/Audios"));
            CreateSaveFolder();
        }

        static Object Asset(string gameType, string path)
        {
            System.Type t = SceneBuilder.GameType(gameType);
            return t == null ? null : Resources.Load(path, t);
        }

        // The folder of the game's saves (KeyValueStorage.KVSSaveLoad), which the main screen lists on start.
        static void CreateSaveFolder()
        {
            System.Type t = SceneBuilder.GameType("KeyValueStorage.KVSSaveLoad");
            if (t == null)
                return;
            object saveLoad = System.Activator.CreateInstance(t);
            var folder = (string)t.GetField("SaveDirectory", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(saveLoad);
            Directory.CreateDirectory(folder);
        }
    }
}
