using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    // The game keeps its saves under the user's documents and its settings under the engine's persistentDataPath: a
    // test points HOME (which .NET reads each time it looks the documents up) and persistentDataPath at a folder of its
    // own, and ends the engine's run when it is done.
    internal sealed class TempHome : IDisposable
    {
        readonly string m_OldHome = Environment.GetEnvironmentVariable("HOME");
        readonly string m_OldData = Application.persistentDataPath;

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        // The game's save folder (KVSSaveLoad's, an internal class of the game) under this home.
        public string SaveFolder
        {
            get
            {
                Type saveLoad = typeof(KeyValueStorage.KVSGameInfo).Assembly.GetType("KeyValueStorage.KVSSaveLoad");
                object saves = System.Activator.CreateInstance(saveLoad);
                return (string)saveLoad.GetField("SaveDirectory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(saves);
            }
        }

        public TempHome()
        {
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Path);
            Application.persistentDataPath = System.IO.Path.Combine(Path, "data");
            // A new home is a new user's first start: the game's localization (a singleton) reads the language anew.
            typeof(StringExtention).Assembly.GetType("LocalizationSystem").GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        public void Dispose()
        {
            EngineLoop.Shutdown();
            Environment.SetEnvironmentVariable("HOME", m_OldHome);
            Application.persistentDataPath = m_OldData;
            Directory.Delete(Path, true);
        }
    }
}
