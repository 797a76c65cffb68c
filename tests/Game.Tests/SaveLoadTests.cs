using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // Saves as the game writes and reads them (KVSSaveLoad, an internal class of the game, reached by reflection), and
    // saving, loading and deleting a game through the start, each test in a home of its own.
    public class SaveLoadTests : IDisposable
    {
        static readonly Type s_SaveLoad = typeof(KVSGameInfo).Assembly.GetType("KeyValueStorage.KVSSaveLoad");

        readonly TempHome m_Home = new TempHome();
        readonly object m_Saves;

        public SaveLoadTests()
        {
            m_Saves = System.Activator.CreateInstance(s_SaveLoad);
        }

        public void Dispose()
        {
            m_Home.Dispose();
        }

        string SaveFolder => m_Home.SaveFolder;

        object Call(string method, params object[] args) => s_SaveLoad.GetMethod(method).Invoke(m_Saves, args);

        // A store as ServerDirector.CreateNewGameDirector makes it (the director object), plus one object with data.
        static KVStoreMaster NewStore(string name, Vector3 chestAt)
        {
            var info = new KVSGameInfo(name, "pass", RegionMM.NA, ServerVisibility.Private, GameMode.EZ, true, 0, new Dictionary<PlayerId, CharacterSelectedInfo>());
            return new KVStoreMaster(new DebugSettings(), info, new List<KVObjectMaster>
            {
                new KVObjectMaster(ServerDirector.DirectorUID, ServerDirector.GlobalIndexCode, NetData.SerializeEmptyObject(), ClientId.Invalid, "Director", false, FormatVersion.v0_12_10, false),
                new KVObjectMaster(new UID(2), 7, NetData.SerializeObject(new List<NetData> { new NetTransformData { Position = chestAt } }), ClientId.Invalid, "Chest", false, FormatVersion.v0_13, false)
            });
        }

        void Save(KVStoreMaster store, int days) => Call("SaveStore", store.GetSaveData("Player", days, 25f), null);

        KVSSaveInfo[] Group(string gameId) => (KVSSaveInfo[])Call("GetSaveGroup", gameId);

        static Vector3 ChestPosition(IKVObjectMaster chest)
        {
            var transform = new NetTransformData();
            NetData.DeserializeObject(new List<NetData> { transform }, chest.Data, chest.FormatVersion, false);
            return transform.Position;
        }

        [Fact]
        public void SavedStoreLoadsBackWithItsObjects()
        {
            KVStoreMaster store = NewStore("Island", new Vector3(700f, 2f, 500f));
            Save(store, 4);

            KVSSaveInfo listed = ((KVSSaveInfo[])Call("GetSavedGames")).Single();
            var loaded = new KVStoreMaster(new DebugSettings(), (KVSSaveLoadData)Call("LoadStore", listed));

            Assert.Equal(("Island", "pass", 4, 25f, true), (listed.ServerName, listed.ServerPassword, listed.Days, listed.Progress, listed.Supported));
            Assert.Equal("w8_", loaded.GameInfo.GameID.Substring(0, 3));
            Assert.Equal(2, loaded.Count);
            Assert.True(Vector3.Distance(new Vector3(700f, 2f, 500f), ChestPosition(loaded.GetDataReadOnly(new UID(2)))) < 0.1f);
        }

        [Fact]
        public void RotationKeepsTheLastThreeCopiesOfAGame()
        {
            KVStoreMaster store = NewStore("Island", Vector3.zero);
            for (int day = 1; day <= 4; day++)
                Save(store, day);

            KVSSaveInfo[] group = Group(store.GameInfo.GameID);
            Assert.Equal(3, Directory.GetFiles(SaveFolder).Length);
            Assert.Equal(new[] { 2, 3, 4 }, group.Select(s => s.Days).OrderBy(d => d));
            // The fourth save went over the oldest copy, the first file.
            Assert.Equal(4, group.Single(s => Path.GetFileName(s.FilePath).EndsWith(":0.save")).Days);
        }

        [Fact]
        public void BrokenCopyIsLeftOutAndTheGameListsItsLastGoodOne()
        {
            KVStoreMaster store = NewStore("Island", Vector3.zero);
            Save(store, 1);
            Save(store, 2);
            KVSSaveInfo newest = Group(store.GameInfo.GameID).Single(s => s.Days == 2);
            File.WriteAllBytes(newest.FilePath, File.ReadAllBytes(newest.FilePath).Take(10).ToArray());

            KVSSaveInfo listed = ((KVSSaveInfo[])Call("GetSavedGames")).Single();

            Assert.Equal(1, listed.Days);
            Assert.Null(Call("LoadStore", newest));
        }

        // As a user would, through the start's input: a hosted game where a day passes, Save and exit in the pause menu
        // (NetManager.SaveStoreAndExit), the save browser and its copies, loading (CreateGame.SetSaveData,
        // NetManager.StartHostLoad, ServerDirector.CreateExistingGameDirector) and deleting.
        [Fact]
        public void SavedAndExitedGameIsListedLoadsBackAsItWasAndIsDeleted()
        {
            NewGameTests.HostNewGame();
            Do("dclick Anna");
            // The server answers the pick over the loopback, in real time; Accept counts once it has.
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            WaitForPlayer();
            UID playerUID = Player.Players.Single().UID;
            Program.Frames(NewGameTests.FramesPerDay);
            string daysSurvived = "Interface:deathdayscount".T() + " 2";
            SaveAndExit(daysSurvived);

            Do("dclick StartButton");
            Do("dclick LoadButton");
            string list = Screen();
            Assert.Contains("[SaveLine(Clone)] Island", list);
            Assert.Contains("[SaveLine(Clone)] 2", list);
            // The line opens the game's copies (the day's autosave and the exit's save), a copy the game's settings.
            Do("dclick SaveLine(Clone)");
            Assert.DoesNotContain("[SaveCopy1] -", Screen());
            Do("dclick SaveCopy0");
            Assert.Contains("[ServerNameInput] \"Island\"", Screen());
            Do("dclick StartGameButton");
            // The saved player comes back without a new pick, in the saved world, with the day it had reached.
            WaitForPlayer();
            Player player = Player.Players.Single();
            Assert.Equal((playerUID, PlayerCharacter.Anna), (player.UID, player.Character));
            Assert.True(UnityEngine.Object.FindObjectOfType<World>().Generated);
            SaveAndExit(daysSurvived);

            Do("dclick StartButton");
            Do("dclick LoadButton");
            Do("click SaveLine(Clone)");
            Do("dclick DeleteSaveButton");
            Do("dclick PositiveButton");
            Assert.True(Shown("NoSaves"));
            Assert.Empty(Directory.GetFiles(SaveFolder));
        }

        // An old folder save (of the format before the .save files) that conversion cannot read, here a Config.byte that
        // ends early: the start offers to convert it, Convert fails, and the folder stays for the next start's offer.
        [Fact]
        public void OldSaveThatFailsToConvertIsKept()
        {
            string oldSave = Path.Combine(SaveFolder, "2017-05-01-10-00-00 Anna");
            Directory.CreateDirectory(oldSave);
            File.WriteAllBytes(Path.Combine(oldSave, "Config.byte"), BitConverter.GetBytes(1));

            Program.Start();
            Do("dclick PositiveButton");
            NewGameTests.Until(() => Shown("MainScreen"));

            Assert.True(Directory.Exists(oldSave));
            Assert.Empty(Directory.GetFiles(SaveFolder));
        }

        // Until the local player is in and its UI set up (NetManager's LocalPlayerServiceLocator).
        static void WaitForPlayer() =>
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<NetManager>()?.LocalPlayerServiceLocator != null);

        static void SaveAndExit(string daysSurvived)
        {
            Do("key Escape");
            Assert.Contains(daysSurvived, Screen());
            Do("dclick SaveAndExitButton");
            Do("dclick ConfirmOkButton");
            NewGameTests.Until(() => Shown("MainScreen"));
        }
    }
}
