// The assets that the engine would have loaded into the game's statics before the first scene, read from the data
// folder that Resources.Load reads; and the save folder that the main screen reads.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Assets
    {
        public static Object PrefabStorage { get; private set; }

        public static void Load()
        {
            UserFolders();
            PrefabStorage = Asset("PrefabStorage", "Data/PrefabStorage");
            SoundObjects.Register((PrefabStorage)PrefabStorage);
            SceneBuilder.SetStatic("PrefabStorage", "instance", PrefabStorage);
            SceneBuilder.SetStatic("SkillSystem", "Instance", Asset("SkillSystem", "Data/Skills"));
            SceneBuilder.SetStatic("AchievementData", "Instance", Asset("AchievementData", "Data/AchievementData"));
            var audios = (AudioAssets)Asset("AudioAssets", "Data/Audios");
            SceneBuilder.SetStatic("AudioAssets", "instance", audios);
            // The sounds' art is missing: each listed clip is a blank one.
            foreach (AudioItem item in audios.clips)
                item.clip = AudioClip.Create(item.id, 0, 1, 44100, false);
            CreateSaveFolder();
        }

        static Object Asset(string gameType, string path)
        {
            Type t = SceneBuilder.GameType(gameType);
            return t == null ? null : Resources.Load(path, t);
        }

        // The user's folders exist, as on a desktop: .NET answers an empty path for a missing one, and the engine's
        // data folder and the game's save folder would then land in the working folder or at the root.
        static void UserFolders()
        {
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolderOption.Create);
        }

        // The folder of the game's saves (KeyValueStorage.KVSSaveLoad), which the main screen lists on start.
        static void CreateSaveFolder()
        {
            Type t = SceneBuilder.GameType("KeyValueStorage.KVSSaveLoad");
            if (t == null)
                return;
            object saveLoad = System.Activator.CreateInstance(t);
            var folder = (string)t.GetField("SaveDirectory", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(saveLoad);
            Directory.CreateDirectory(folder);
        }
    }
}
