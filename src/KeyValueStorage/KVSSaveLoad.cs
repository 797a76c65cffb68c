/*
 * Stores key-value store saves as binary files in one folder under the user's Documents folder,
 * and converts old folder-based saves into that format. SaveStore writes four parts in a fixed
 * order: save header, main store, last used UID and command queue. LoadStore reads the same four
 * parts back in that order, so the two must change together. SaveStore writes to a temporary file
 * and then moves it into place, keeping up to SaveGroupSize files per game id; GetSavedGames and
 * GetSaveGroup list those files by reading only their headers through GetSaveInfo. A small text
 * file of recent lobby ids sits in the same folder, and most file errors are logged through
 * Unity's Debug instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using Transport;
using NetObjects;

namespace KeyValueStorage
{
	/// <summary>
	/// The only per-instance state is SaveDirectory, which the constructor sets once; every path
	/// below is built from it.
	/// </summary>
	class KVSSaveLoad
	{
		/// <summary>
		/// Ends with a directory separator, so file paths are formed by plain string concatenation.
		/// </summary>
		readonly string SaveDirectory;
		/// <summary>
		/// Largest number of save files kept per game id. With 3, one game uses id.save, then
		/// id_1.save and id_2.save, and after that the file with the oldest write time is
		/// overwritten.
		/// </summary>
		const int SaveGroupSize = 3;

		/// <summary>
		/// Turns a game id into a usable file name by replacing every character that is invalid in
		/// a file name or path with '_'. For example "a/b" becomes "a_b". The set of invalid
		/// characters depends on the platform.
		/// </summary>
		string GetFileName(string gameId)
		{
			string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
			// Regex.Escape makes the invalid characters literal inside the character class, so the
			// pattern matches any one of them.
			return new Regex(string.Format("[{0}]", Regex.Escape(invalid))).Replace(gameId, "_");
		}

		/// <summary>
		/// Passing withExtension false gives the base path, which SaveStore uses to build numbered
		/// names such as id_1.save.
		/// </summary>
		string GetSavePath(string gameId, bool withExtension = true)
		{
			gameId = GetFileName(gameId);
			string res = SaveDirectory + gameId;
			if (withExtension)
				res += ".save";
			return res;
		}

		string GetSavePath(KVSSaveInfo info, bool withExtension = true)
		{
			return GetSavePath(info.GameID, withExtension);
		}

		string RecentServersPath {
			get { return SaveDirectory + "recents.servers"; }
		}

		/// <summary>
		/// Cleans the save info, writes the save to a temporary file and then moves it to a slot in
		/// the game's save group. The callback runs in the finally block, so it fires whether or
		/// not the write succeeded.
		/// </summary>
		public void SaveStore(KVSSaveLoadData data, Action onSaveEnd = null)
		{
			string savePath = GetSavePath(data.SaveInfo);
			if (!Directory.Exists(SaveDirectory))
				Directory.CreateDirectory(SaveDirectory);

			// Iterates a ToArray snapshot so entries can be removed from SelectedCharacters during
			// the loop. Characters whose UID is invalid are dropped from the caller's own save
			// info before it is written.
			foreach (KeyValuePair<PlayerId, CharacterSelectedInfo> pair in data.SaveInfo.SelectedCharacters.ToArray())
			{
				if (!pair.Value.UID.IsValid)
					data.SaveInfo.SelectedCharacters.Remove(pair.Key);
			}

			// Writing to a temporary file first means that a failure during serialization leaves
			// any existing save file untouched.
			string tmpPath = savePath + ".temp";
			try
			{
				// The order of the writes below must match the order of the reads in LoadStore.
				using (var stream = new FileStream(tmpPath, FileMode.OpenOrCreate))
				using (var writer = new BinaryWriter(stream))
				{
					data.SaveInfo.Serialize(writer);
					SerializeMainStore(writer, data.MainStore);
					// The UID goes to disk as a 4-byte unsigned value, and LoadStore reads it back
					// with ReadUInt32.
					writer.Write((uint)data.LastUsedUID);
					SerializeCommandQueue(writer, data.CmdQueue);
					// Closing here flushes the data before ReplaceFile moves the file. The using
					// blocks then dispose of the streams again.
					stream.Close();
				}

				// The main id.save path is used only for the first save of a game. Later saves go
				// to a numbered file or overwrite the oldest file in the group.
				if (File.Exists(savePath))
				{
					// Group size example: if only id.save exists, the length is 1 and the new file
					// becomes id_1.save. With three readable files, the one with the oldest
					// LastWriteTime is overwritten.
					var existingSaves = GetSaveGroup(data.SaveInfo.GameID);
					if (existingSaves.Length < SaveGroupSize)
						savePath = string.Format("{0}_{1}.save", GetSavePath(data.SaveInfo, false), existingSaves.Length);
					else
						savePath = existingSaves.OrderBy(x => x.LastWriteTime).First().FilePath;
				}

				// ReplaceFile logs its own errors, so a failed move still reaches the finally
				// block below.
				ReplaceFile(tmpPath, savePath);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				// Removes the temporary file if it is still there. After a successful move it is
				// already gone.
				File.Delete(tmpPath);

				if (onSaveEnd != null)
					onSaveEnd();
			}

			// remove old w8 file
			if (data.SaveInfo.GameID.StartsWith("w8_"))
			{
				// Runs after the try block, even when the save failed. For an id with the "w8_"
				// prefix, it deletes the file named after the same id without that prefix.
				string oldPath = GetSavePath(data.SaveInfo.GameID.Substring("w8_".Length));
				if (File.Exists(oldPath))
					File.Delete(oldPath);
			}
		}

		/// <summary>
		/// Uses the file recorded in save when there is one, otherwise the game's main id.save
		/// path. Returns null when the folder is missing or any read throws.
		/// </summary>
		public KVSSaveLoadData LoadStore(KVSSaveInfo save)
		{
			string savePath = save.FilePath ?? GetSavePath(save);
			try
			{
				if (!Directory.Exists(SaveDirectory))
					return null;

				// The read order below mirrors the write order in SaveStore.
				using (var stream = new FileStream(savePath, FileMode.OpenOrCreate))
				using (var reader = new BinaryReader(stream))
				{
					var saveInfo = new KVSSaveInfo(savePath, reader);
					var mainStore = DeserializeMainStore(reader);
					UID lastUsedUID = (UID)reader.ReadUInt32();
					var cmdQueue = DeserializeCommandQueue(reader);
					stream.Close();

					// Keeps the caller's info object when it already points at a file. Otherwise
					// the header just read from disk is used.
					return new KVSSaveLoadData(save.FilePath != null ? save : saveInfo, mainStore, lastUsedUID, cmdQueue);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Deletes only the file recorded in save.FilePath. The other files of the same game id
		/// stay, so GetSavedGames will then report the next newest file of that group.
		/// </summary>
		public void DeleteSave(KVSSaveInfo save)
		{
			string savePath = save.FilePath;
			try
			{
				if (Directory.Exists(SaveDirectory))
					File.Delete(savePath);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public KVSSaveInfo[] GetSavedGames()
		{
			if (!Directory.Exists(SaveDirectory))
				return new KVSSaveInfo[0];

			// Headers that fail to parse come back as null and are dropped. The remaining saves
			// are grouped by GameID, and only the one with the latest LastWriteTime in each group
			// is returned.
			return Directory.GetFiles(SaveDirectory, "*.save")
				.Select(GetSaveInfo)
				.Where(x => x != null)
				.GroupBy(x => x.GameID)
				.Select(x => x.OrderByDescending(y => y.LastWriteTime).First())
				.ToArray();
		}

		public KVSSaveInfo[] GetSaveGroup(string gameId)
		{
			if (!Directory.Exists(SaveDirectory))
				return new KVSSaveInfo[0];

			// The wildcard can also match files of other ids that share the same prefix. The
			// GameID comparison keeps only exact matches.
			return Directory.GetFiles(SaveDirectory, GetFileName(gameId) + "*.save")
				.Select(GetSaveInfo)
				.Where(x => x != null && x.GameID == gameId)
				.ToArray();
		}

		public int OldSavesCount
		{
			// Each subdirectory of the save folder counts as one old-format save. Unlike the
			// listing methods above, there is no existence check here, so the folder must exist.
			get { return Directory.GetDirectories(SaveDirectory).Length; }
		}

		public void ConvertOldSaves(TextAsset globalQuestsXML, TextAsset localQuestsXML)
		{
			// Converts the folders one after another. Each conversion handles its own errors, so
			// one bad folder does not stop the others.
			foreach (string path in Directory.GetDirectories(SaveDirectory))
				ConvertOldSave(path, globalQuestsXML, localQuestsXML);
		}

		public void DeleteOldSaves()
		{
			// Removes every old-format folder together with its contents, whether or not it was
			// converted.
			foreach (string path in Directory.GetDirectories(SaveDirectory))
				Directory.Delete(path, true);
		}

		/// <summary>
		/// Rebuilds one old folder save (Config.byte, World.byte, Quests.byte, Player.byte) into a
		/// new key-value store and saves it. The finally block deletes the folder once the new store
		/// has gone to SaveStore; a failed conversion keeps it, so the next start offers it again.
		/// </summary>
		void ConvertOldSave(string path, TextAsset globalQuestsXML, TextAsset localQuestsXML)
		{
			// Set only once SaveStore has returned. The finally block deletes the source folder
			// only when this is true.
			bool converted = false;
			try
			{
				// OLD SAVE READ
				#region OLD SAVE READ
				int ClientsCount;
				// The folder name holds a date part and a session part separated by a space; they
				// are split further down.
				string gameId = Path.GetFileNameWithoutExtension(path);
				string visibleName;
				// These defaults fill save-info fields that the old format does not store.
				string guid = string.Empty;
				RegionMM lobbyRegion = RegionMM.EU;
				ServerVisibility mapVisibility = ServerVisibility.Public;
				GameMode gameMode;
				PlayerCharacter character = PlayerCharacter.William;
				int mapSeed;
				int visibleSeed;
				bool twoPlayers;

				Dictionary<PlayerId, CharacterSelectedInfo> SelectedCharacters = new Dictionary<PlayerId, CharacterSelectedInfo>();

				//Objects
				List<OldObjectData> objectData = new List<OldObjectData>();

				//Buildings names
				Dictionary<uint, string> buildingNames = new Dictionary<uint, string>();
				//chests
				Dictionary<uint, List<Item>> chestData = new Dictionary<uint, List<Item>>();
				//config
				using (var stream = new MemoryStream(File.ReadAllBytes(Path.Combine(path, "Config.byte"))))
				using (var reader = new BinaryReader(stream))
				{
					// The fields are read strictly in file order. Values that are not needed are
					// still read so that the reader advances past them.
					ClientsCount = reader.ReadInt32();
					bool isOffline = reader.ReadBoolean();
					visibleName = reader.ReadString();
					if (string.IsNullOrEmpty(visibleName))
						visibleName = "The WildEight Server";
					// A version below 0.9 causes the folder to be deleted with no conversion; the
					// finally block then skips its Delete because the folder is already gone.
					if (reader.ReadSingle() < 0.9f)
					{
						// prevent alpha 0.4 map seed load
						Directory.Delete(path, true);
						// The return still passes through the finally block, but converted is
						// false, so that block does nothing here.
						return;
					}
					// Skipped fields are read and discarded to keep the stream position correct.
					reader.ReadInt32();
					gameMode = (GameMode)reader.ReadInt32();
					mapSeed = reader.ReadInt32();
					reader.ReadInt32();
					reader.ReadBoolean();
					visibleSeed = reader.ReadInt32();
					twoPlayers = reader.ReadBoolean();
				}
				//world
				using (var stream = new MemoryStream(File.ReadAllBytes(Path.Combine(path, "World.byte"))))
				using (var reader = new BinaryReader(stream))
				{
					//objects
					int objCount = reader.ReadInt32();
					// Every object record starts with a uint and a flag. When the flag is true the
					// record ends there; otherwise the fields below follow.
					for (int i = 0; i < objCount; i++)
					{
						reader.ReadUInt32();
						if (!reader.ReadBoolean())
						{
							uint uid = reader.ReadUInt32();
							int prefabId = reader.ReadInt32();
							reader.ReadSingle(); // health
							reader.ReadInt32(); // owner
							Vector3 position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
							Vector3 rotation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
							reader.ReadBoolean(); // haunted
							reader.ReadByte(); // sign

							try
							{
								// All fields are already consumed, so an unknown prefab id only
								// drops this object and the stream stays aligned.
								string prefabStringId = PrefabStorage.GetId(prefabId);
								objectData.Add(new OldObjectData
								{
									UID = uid,
									Position = position,
									Rotation = rotation,
									PrefabID = prefabStringId
								});
							}
							catch (Exception)
							{
								Debug.LogError("PrefabIdHash(Convert old Objects) was not found");
							}
						}
					}

					// building names
					int buildingCount = reader.ReadInt32();
					for (int i = 0; i < buildingCount; i++)
					{
						// If a uid appears twice, the later name overwrites the earlier one.
						uint uid = reader.ReadUInt32();
						buildingNames[uid] = reader.ReadString();
					}

					// chests
					int chestCount = reader.ReadInt32();

					for (int j = 0; j < chestCount; j++)
					{
						// Each chest is a uid followed by a count of item entries.
						uint chestUID = reader.ReadUInt32();
						int itemsCount = reader.ReadInt32();
						List<Item> itemList = new List<Item>();
						for (int i = 0; i < itemsCount; i++)
						{
							Item item = null;

							// Null entries carry no further fields. They are still added to the
							// list as null, so slot positions are preserved.
							bool isNull = reader.ReadBoolean();
							if (!isNull)
							{
								try
								{
									int prefabId = reader.ReadInt32();
									int count = reader.ReadInt32();
									float itemHealth = reader.ReadSingle();
									// All fields are read before the prefab id is resolved, so an
									// unknown id keeps the stream aligned for the remaining chest data.
									item = new Item(PrefabStorage.GetId(prefabId), count) { health = itemHealth };
								}
								catch (Exception)
								{
									Debug.LogError("PrefabIdHash(Chest items) was not found");
								}
							}

							itemList.Add(item);
						}

						// A duplicate chest uid overwrites the earlier item list.
						chestData[chestUID] = itemList;
					}
				}

				#endregion
				//OLD SAVE READ FINISH
				#region SPLIT session case
				string[] DateAndSession = gameId.Split(' ');
				// On a parse failure, TryParseExact leaves creationDate at DateTime's default
				// value, and that becomes the save's LastWriteTime.
				DateTime creationDate;
				DateTime.TryParseExact(DateAndSession[0], "yyyy-MM-dd-HH-mm-ss",
					CultureInfo.InvariantCulture, DateTimeStyles.None, out creationDate);

				DateTime LastWriteTime = creationDate;
				// The new game id is only the date part, so a folder named "A William" gives the
				// id "A".
				gameId = DateAndSession[0];
				// Only the second word is inspected, and any later words are ignored. Enum values
				// are tested in order, so the last character name that occurs in that word wins.
				// In the example above the character is William.
				if (!(DateAndSession == null || DateAndSession.Length < 2))
				{
					foreach (PlayerCharacter item in Enum.GetValues(typeof(PlayerCharacter)))
					{
						if (DateAndSession[1].Contains(item.ToString()))
							character = item;

					}
				}
				#endregion SPLIT session case
				#region KVStore create
				// The converted save is registered under the player name "Player", the same name
				// used for SelectedCharacters and GetSaveData below.
				KVSSaveInfo saveInfo = new KVSSaveInfo(gameId, visibleName,
					guid, lobbyRegion, mapVisibility, gameMode, twoPlayers,
					ClientsCount,
					SelectedCharacters, LastWriteTime, "Player", null, 0f);

				// The director object starts with empty data. It is filled with the player list
				// once the player object exists.
				KVObjectMaster directorObj = new KVObjectMaster(ServerDirector.DirectorUID, ServerDirector.GlobalIndexCode,
					NetData.SerializeEmptyObject(), ClientId.Invalid, "Director", false, FormatVersion.v0_12_10, false);

				// The new store starts out holding only the director; every later object is added
				// to it through the Server* calls.
				KVStoreMaster createNewServerKVS = new KVStoreMaster(new DebugSettings(), saveInfo,
					 new List<KVObjectMaster> { directorObj });

				//setup engine objects 
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "World");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "DayNightControl");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "MapController");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "TransitSystem");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "Broadcaster");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "VisualEffectCenter");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "QuestSystem");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "ChannelBufferOverflowTester");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "WeatherController");
				createNewServerKVS.ServerCreateGlobal(ClientId.Invalid, "ChatController");
				#endregion KVStore create

				#region mainworld QuestDataInit
				// Only the ids of completed global quests are taken from Quests.byte. The rest of
				// the file is read just to step over it.
				byte[] bytes = File.ReadAllBytes(Path.Combine(path, "Quests.byte"));
				QuestStorageData globalQuestStorage = new QuestStorageData();
				QuestItemStorageData questItemStorage = new QuestItemStorageData();
				using (var stream = new MemoryStream(bytes))
				using (var reader = new BinaryReader(stream))
				{
					var doc = new System.Xml.XmlDocument();
					doc.InnerXml = globalQuestsXML.text;
					// Quests come from the XML asset, not from the old save. A duplicate quest ID
					// makes ToDictionary throw, which fails the whole conversion and keeps the
					// folder.
					globalQuestStorage.QuestByID = doc.GetElementsByTagName("Quest")
						.OfType<System.Xml.XmlElement>()
						.Select(Quest.FromXML)
						.Where(x => x != null)
						.OrderBy(x => x.IsSideQuest)
						.ThenByDescending(x => x.Priority)
						.ToDictionary(x => x.ID, x => x);

					// Goal entries that are still active hold nothing that is kept. Each nested
					// field is read only to advance the reader.
					int goalsCount = reader.ReadInt32();
					for (int j = 0; j < goalsCount; j++)
					{
						reader.ReadString();
						bool hasMoveTarget = reader.ReadBoolean();
						if (hasMoveTarget)
							reader.ReadUInt16();
						int killGoalsCount = reader.ReadInt32();
						for (int i = 0; i < killGoalsCount; i++)
						{
							reader.ReadString();
							bool hasKillTarget = reader.ReadBoolean();
							if (hasKillTarget)
							{
								reader.ReadUInt16();
								reader.ReadUInt32();
							}
							bool hasLocationtarget = reader.ReadBoolean();
							if (hasLocationtarget)
								reader.ReadString();
							reader.ReadUInt16();
						}

						// The nested entry layout matches the kill-goal layout above, with
						// different field meanings.
						int activeGoalsCount = reader.ReadInt32();
						for (int i = 0; i < activeGoalsCount; i++)
						{
							reader.ReadString();
							bool hasDropTarget = reader.ReadBoolean();
							if (hasDropTarget)
							{
								reader.ReadUInt16();
								reader.ReadUInt32();
							}
							bool hasActionTarget = reader.ReadBoolean();
							if (hasActionTarget)
								reader.ReadString();
							reader.ReadUInt16();
						}
					}

					int completedGoalsCount = reader.ReadInt32();
					for (int j = 0; j < completedGoalsCount; j++)
					{
						string questId = reader.ReadString();
						bool hasMoveTarget = reader.ReadBoolean();
						if (hasMoveTarget)
							reader.ReadUInt16();
						// Completed quest ids that are missing from the XML are ignored. Any
						// exception from ForceComplete is swallowed.
						if (globalQuestStorage.QuestByID.ContainsKey(questId))
						{
							try
							{
								globalQuestStorage.QuestByID[questId].ForceComplete();
							}
							catch (Exception) { }
						}

						// These kill-goal entries are read only to reach the next completed quest.
						int killGoalsCount = reader.ReadInt32();
						for (int i = 0; i < killGoalsCount; i++)
						{
							reader.ReadString();
							bool hasKillTarget = reader.ReadBoolean();
							if (hasKillTarget)
							{
								reader.ReadUInt16();
								reader.ReadUInt32();
							}
							bool hasLocationtarget = reader.ReadBoolean();
							if (hasLocationtarget)
								reader.ReadString();
							reader.ReadUInt16();
						}
					}

					int questItemNamesCount = reader.ReadInt32();
					for (int j = 0; j < questItemNamesCount; j++)
					{
						string questItemName = reader.ReadString();
						// A count follows only a non-empty name. An empty name has no count field,
						// so nothing more is read for it.
						if (!string.IsNullOrEmpty(questItemName))
						{
							Item questItem = new Item(questItemName, 1) { Count = reader.ReadInt32() };
							questItemStorage.QuestItems.Add(questItem);
						}
					}

					// Both quest stores become global objects that hold one serialized component
					// each.
					createNewServerKVS.ServerCreateWithData(NetData.SerializeObject(new List<NetData> { globalQuestStorage }),
						ServerDirector.GlobalIndexCode, ClientId.Invalid, "GlobalQuestStorage", false);
					createNewServerKVS.ServerCreateWithData(NetData.SerializeObject(new List<NetData> { questItemStorage }),
						ServerDirector.GlobalIndexCode, ClientId.Invalid, "QuestItemStorage", false);

				}
				#endregion mainworld QuestDataInit
				#region player save creation
				//create player for server : setups server Uid & PlayerList for SD;
				KVObject playerObj = createNewServerKVS.ServerCreatePlayer(Vector3.zero, Quaternion.identity, ClientId.Invalid, character.ToString());
				// The player's id is the current Steam persona name, linked to the new player
				// object and the chosen character.
				List<PlayerInfo> playerInfos = new List<PlayerInfo>
				{
					new PlayerInfo((PlayerId)Steamworks.SteamFriends.GetPersonaName(), playerObj.UID, character),
				};
				// Replaces the director's empty data with a list that holds only this one player.
				directorObj.Data = NetData.SerializeObject(new List<NetData>
				{
					new ServerDirectorData { PlayerInfos = playerInfos },
				});

				//player data init
				PlayerSkillsData skillsData = new PlayerSkillsData();
				PlayerInventoryData inva = new PlayerInventoryData();
				PlayerBuildingsData creationsData = new PlayerBuildingsData();
				PlayerCreaturesData petsData = new PlayerCreaturesData();
				PlayerExperienceData xpData = new PlayerExperienceData();
				EquipmentData equipData = new EquipmentData();
				PlayerData playerData = new PlayerData();
				QuestStorageData playerQuestStorage = new QuestStorageData();
				TutorialHintSystemData tutorialData = new TutorialHintSystemData();
				float health;
				float hunger;
				float warmth;
				float stamina;

				using (var stream = new MemoryStream(File.ReadAllBytes(Path.Combine(path, "Player.byte"))))
				using (var reader = new BinaryReader(stream))
				{
					// Player quests also come from an XML asset. The Tutorial quest is then
					// completed and the tutorial state is marked finished, so a converted player
					// does not start the tutorial again.
					var doc = new System.Xml.XmlDocument();
					doc.InnerXml = localQuestsXML.text;
					playerQuestStorage.QuestByID = doc.GetElementsByTagName("Quest")
						.OfType<System.Xml.XmlElement>()
						.Select(Quest.FromXML)
						.Where(x => x != null)
						.OrderBy(x => x.IsSideQuest)
						.ThenByDescending(x => x.Priority)
						.ToDictionary(x => x.ID, x => x);

					if (playerQuestStorage.QuestByID.ContainsKey("Tutorial"))
					{
						playerQuestStorage.QuestByID["Tutorial"].ForceComplete();
					}

					tutorialData.CompletedSteps.Add("HowToMove");
					tutorialData.TutorialStarted = true;
					tutorialData.TutorialFinished = true;

					Vector3 position = new Vector3();
					position.x = reader.ReadSingle();
					position.y = reader.ReadSingle();
					position.z = reader.ReadSingle();

					health = reader.ReadSingle();
					hunger = reader.ReadSingle();
					warmth = reader.ReadSingle();
					stamina = reader.ReadSingle();

					// Set before the saved skills are read, so a saved Map entry overrides this
					// level.
					skillsData.GetOrAdd("Map").Level = 1;

					int skillsCount = reader.ReadInt32();
					for (int i = 0; i < skillsCount; i++)
					{
						string skillID = reader.ReadString();
						int skillLevel = reader.ReadInt32();
						// The body runs only when skillLevel is positive, so a skill saved at
						// level 0 is not added.
						for (int j = 0; j < skillLevel; j++)
						{
							skillsData.GetOrAdd(skillID).Level = skillLevel;
						}
					}
					// Tutorial hint records are skipped; the tutorial state is fixed above
					// instead.
					int tutorialHints = reader.ReadInt32();
					for (int i = 0; i < tutorialHints; i++)
					{
						reader.ReadString();
						reader.ReadBoolean();
					}

					// ChangeSize must run before Slots is indexed by i.
					int inventorySize = reader.ReadInt32();
					inva.ChangeSize(inventorySize);
					for (int i = 0; i < inventorySize; i++)
					{
						bool fill = reader.ReadBoolean();
						if (fill)
						{
							string id = reader.ReadString();
							int count = reader.ReadInt32();
							float dmg = reader.ReadSingle();
							// A filled slot with an empty id still has its count and health
							// consumed, and the slot is left as ChangeSize made it.
							if (!string.IsNullOrEmpty(id))
							{
								Item item = new Item(id, 1) { Count = count, health = dmg };
								inva.Slots[i] = item;
							}
						}
					}

					// Each building record is always read in full. It becomes an object only when
					// World.byte has an object with the same uid, since that object supplies the
					// position and rotation.
					int buildingsCount = reader.ReadInt32();
					for (int i = 0; i < buildingsCount; i++)
					{
						string id = reader.ReadString();

						uint bUid = reader.ReadUInt32();

						int j = reader.ReadInt32();
						reader.ReadBoolean(); // isBuild
						reader.ReadByte(); // signData
						var data = objectData.FirstOrDefault(o => o.UID == bUid);
						if (data != null)
						{
							BuildingData buildingData;
							string customName = string.Empty;
							if (buildingNames.ContainsKey(bUid))
								customName = buildingNames[bUid];
							// Campfire and Furnace get BurnerData; every other building gets plain
							// BuildingData.
							if (id == "Campfire"        // CampFire
							  || id == "Furnace")     // Furnace
							{
								buildingData = new BurnerData { Level = (byte)j, OwnerUID = playerObj.UID, CustomName = customName };
							}
							else
							{
								buildingData = new BuildingData { Level = (byte)j, OwnerUID = playerObj.UID, CustomName = customName };
							}
							// A chest whose uid matches this building is stored inside it. The
							// chest is then removed from chestData so the loop near the end does
							// not create it a second time.
							InventoryData chestInv = new InventoryData();
							if (chestData.ContainsKey(bUid))
							{
								chestInv.Slots = chestData[bUid];
								chestData.Remove(bUid);
							}
							byte[] netObjData = NetData.SerializeObject(new List<NetData> {
								new NetTransformData { Position = data.Position, Rotation = Quaternion.Euler(data.Rotation) },
								buildingData,
								chestInv
							});
							// The object is placed in the tile that contains its position.
							KVObject newObj = createNewServerKVS.ServerCreateWithData(netObjData, TileTemplate.GetIndex(data.Position).ToCode(), ClientId.Invalid, id, false);
							PlayerBuildingData buildingInfo = new PlayerBuildingData
							{
								ID = id,
								Level = (byte)j,
								UID = newObj.UID,
								IsPacked = false
							};
							//save new data on creation
							creationsData.AddOrUpdateBuildingData(buildingInfo);
							//assign shelter if he is unique
							if (creationsData.IsUnique(id))
							{
								// Unique buildings are also recorded by id, so that later lookups
								// by id, such as the shelter and follower code below, can find
								// them.
								creationsData.UniqueBuildings[id] = buildingInfo;
							}
						}
					}

					bool isCreature = reader.ReadBoolean();
					if (isCreature)
					{
						// Apart from the name and the values used below, the creature fields are
						// read and discarded.
						reader.ReadUInt32();
						string creatureId = reader.ReadString();
						float creatureHunger = reader.ReadSingle();
						reader.ReadUInt32();
						string name = reader.ReadString();
						reader.ReadUInt32();
						int creatureHealth = reader.ReadInt32(); // skip cell code and health
						float creatureMorale = reader.ReadSingle();//morale
						reader.ReadInt32(); // enemyUID

						Vector3 creaturePos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						Vector3 creatureRot = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

						reader.ReadBoolean();  // tamed


						reader.ReadByte();// signData
										  //Creature load

						CreatureHolderData creatureData = new CreatureHolderData();
						// The creature's component gets its stats from the saved values, its owner
						// is the new player, and it is created at the saved position.
						creatureData.Get(StatType.Health).value = creatureMorale;
						creatureData.Get(StatType.Satiety).value = creatureHunger;
						creatureData.OwnerUID = playerObj.UID;

						byte[] bytesInfoObj = NetData.SerializeObject(new List<NetData> {
							new NetTransformData { Position = creaturePos, Rotation = Quaternion.Euler(creatureRot) },
							creatureData, });

						KVObject newObj = createNewServerKVS.ServerCreateWithData(bytesInfoObj, TileTemplate.GetIndex(creaturePos).ToCode(),
							ClientId.Invalid, creatureId, false);
						//write save data about creation
						petsData.OwnerUID = playerObj.UID;
						petsData.CreatureUID = newObj.UID;
						petsData.CreatureID = newObj.PrefabId;
						petsData.Name = name;
						//followerinit

						bool isFollower = reader.ReadBoolean();
						// The follower record exists in the file only when a creature was saved.
						if (isFollower)
						{
							reader.ReadUInt32(); // uid
							int prefubId = reader.ReadInt32();                 // prefabId
							float fhealth = reader.ReadSingle();           // health
							reader.ReadInt32(); // cell code
							new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
							new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

							reader.ReadBoolean(); // tamed
							reader.ReadByte(); // signData

							//load Follower
							CreatureDirectFollowerData followerData = new CreatureDirectFollowerData();
							//write all data about follower to save directFollower Cc
							followerData.Get(StatType.Health).value = fhealth;
							// The follower is set to follow the newly created creature.
							followerData.FollowTargetUID = newObj.UID;

							try
							{
								//generate save buff
								KVObjectMaster object2Save = createNewServerKVS.GetDataReadOnly(creationsData.GetById(PrefabStorage.GetId(prefubId)).UID) as KVObjectMaster;
								// The follower data is written into the player's building whose id
								// matches the follower's prefab. Any exception in this block is
								// logged and FollowerUID is left as it was.
								InventoryData inventoInitial = new InventoryData();
								BuildingData horseData = new BuildingData();

								NetData.DeserializeObject(new List<NetData> { inventoInitial, horseData },
										object2Save.Data, FormatVersion.v0_12_10, false);

								byte[] bytesInfoObj2 = NetData.SerializeObject(new List<NetData> {
									new NetTransformData { Position = creaturePos, Rotation = Quaternion.Euler(creatureRot) },
									followerData, inventoInitial, horseData });
								object2Save.Data = bytesInfoObj2;
								//save data about follower
								petsData.FollowerUID = object2Save.UID;
							}
							catch (Exception)
							{
								Debug.LogError("PrefabIdHash(Creature Follower) was not found");
							}
							//enable friendly fire
							petsData.FriendlyFire = true;
						}
					}

					//shelter
					if (creationsData.ShelterUID != null)
					{
						// The shelter inventory is read from the stream only when a shelter was
						// registered above, so the reads that follow depend on this branch.
						KVObjectMaster box = createNewServerKVS.GetDataReadOnly(creationsData.ShelterUID.UID) as KVObjectMaster;
						InventoryData shelterData = new InventoryData();
						NetTransformData transData = new NetTransformData();
						BuildingData buiData = new BuildingData();
						NetData.DeserializeObject(new List<NetData> { shelterData, transData, buiData },
							box.Data, FormatVersion.v0_12_10, false);

						int shelterInventorySize = reader.ReadInt32();
						shelterData.ChangeSize(shelterInventorySize);

						for (int i = 0; i < shelterInventorySize; i++)
						{
							bool fill = reader.ReadBoolean();
							Item item = null;
							if (fill)
							{
								string shelterCaraftsId = reader.ReadString();
								int shelterCraftsCount = reader.ReadInt32();
								float shelterCraftsHealth = reader.ReadSingle();
								if (!string.IsNullOrEmpty(shelterCaraftsId))
								{
									// Health is read for every filled slot, so an empty id keeps
									// the reader aligned.
									item = new Item(shelterCaraftsId, shelterCraftsCount) { health = shelterCraftsHealth };
								}
							}
							// Empty or unknown slots are stored as null, which keeps the positions
							// of the other items.
							shelterData.Slots[i] = item;
						}

						byte[] newInvData = NetData.SerializeObject(new List<NetData> { shelterData, transData, buiData });
						box.Data = newInvData; // save new data with inventory
					}

					//xpdata
					foreach (ExperienceType type in Enum.GetValues(typeof(ExperienceType)))
					{
						// One record is stored for each experience type except Creation, in enum
						// order.
						if (type != ExperienceType.Creation)
						{
							ExperienceData data = xpData.GetOrAdd(type);
							data.RealValue = reader.ReadSingle();
							data.Level = reader.ReadInt32();
							data.Points = reader.ReadInt32();
						}
					}
					// One more float and two ints are read and discarded.
					reader.ReadSingle();
					reader.ReadInt32();
					reader.ReadInt32();

					int equipInvSize = reader.ReadInt32();
					for (int i = 0; i < equipInvSize; i++)
					{
						bool isNull = reader.ReadBoolean();
						if (!isNull)
						{
							string id = reader.ReadString();
							int count = reader.ReadInt32();
							float itemHealth = reader.ReadSingle();
							if (!string.IsNullOrEmpty(id))
							{
								Item item = new Item(id, count) { Count = count, health = itemHealth };
								// An item is equipped only when its prefab resolves and its type
								// is one of the cases below; any other item is dropped.
								if (item != null && item.prefab != null)
								{
									switch (item.type)
									{
										case ItemType.Helm: equipData.Helm = item; break;        // set helmet
										case ItemType.Armor: equipData.Armor = item; break;      // set armor
										case ItemType.Arrow: equipData.Arrow = item; break;      // set arrows
										case ItemType.Boots: equipData.Boots = item; break;      // set boots
										case ItemType.Tool: equipData.FirstTool = item; break;   // set first tool
										default: break;
									}
								}
							}
						}
					}
					// Each weapon slot is a presence flag followed by an id, a count and a health
					// value.
					if (reader.ReadBoolean())
					{
						string fItemId = reader.ReadString();
						int fItemCount = reader.ReadInt32();
						float fItemHealth = reader.ReadSingle();
						if (!string.IsNullOrEmpty(fItemId))
						{
							equipData.FirstWeapon = new Item(fItemId, 1) { Count = fItemCount, health = fItemHealth };
						}
					}
					if (reader.ReadBoolean())
					{
						string sItemId = reader.ReadString();
						int sItemCount = reader.ReadInt32();
						float sItemHealth = reader.ReadSingle();
						if (!string.IsNullOrEmpty(sItemId))
						{
							equipData.SecondWeapon = new Item(sItemId, 1) { Count = sItemCount, health = sItemHealth };
						}
					}

					// The stored value is shifted by one before the cast, so a stored 0 becomes
					// the DoubleSlotType with value 1.
					equipData.EquippedWeaponType = (DoubleSlotType)(reader.ReadInt32() + 1);   // set type
				}

				//few additions for KVStore

				SelectedCharacters.Add((PlayerId)"Player", new CharacterSelectedInfo(character, playerObj.UID));
				// The conversion registers a single selected character, for "Player".
				createNewServerKVS.GameInfo.SelectedCharacters = SelectedCharacters;
				//few additions for playerData & player state

				playerData.Dead = health <= 0;
				// The player counts as dead when the saved health is 0 or lower.
				playerData.Get(StatType.Health).value = health;
				playerData.Get(StatType.Satiety).value = hunger;
				playerData.Get(StatType.Warm).value = warmth;
				playerData.Get(StatType.Stamina).value = stamina;

				//Inventory objectSetup
				KVObject objInve = createNewServerKVS.ServerCreateWithData(NetData.SerializeObject(new List<NetData> { inva }),
					playerObj.TileCode, ClientId.Invalid, string.Empty, false);
				// The inventory lives in its own object. The player's data maps the inventory's
				// sub id from the player prefab to that object's UID.
				PlayerInventory playerInve = PrefabStorage.Get(playerObj.PrefabId).GetComponentInChildren<PlayerInventory>();
				NetSubIdentityId playerInvePrefubSubId = playerInve.GetComponent<NetSubIdentityId>();
				Dictionary<ushort, UID> nwIdSubUid = new Dictionary<ushort, UID>() { { playerInvePrefubSubId.SubId, objInve.UID } };

				// Components are written in this order, and whatever reads the player's data must
				// expect the same order.
				playerObj.Data = NetData.SerializeObject(new List<NetData> {  //new save pos in case when player had dead or be on secret place
					new NetTransformData { Position = new Vector3(725,1,520) },
					new NetSubIdentityManagerData { SubUIDs = nwIdSubUid },
					skillsData, creationsData, petsData, xpData, playerQuestStorage,
					tutorialData, equipData, playerData
				});

				// Chests that were not attached to a building become standalone objects using
				// their world prefab. Chests with no matching world object are dropped.
				foreach (uint chestUID in chestData.Keys)
				{
					var data = objectData.FirstOrDefault(o => o.UID == chestUID);
					if (data != null)
					{
						InventoryData chestInv = new InventoryData { Slots = chestData[chestUID] };
						createNewServerKVS.ServerCreateWithData(NetData.SerializeObject(new List<NetData> { chestInv }),
							TileTemplate.GetIndex(data.Position).ToCode(), ClientId.Invalid, data.PrefabID, false);
					}
				}
				//store new save to location.
				SaveStore(createNewServerKVS.GetSaveData("Player", mapSeed, 0f));
				// Marks the conversion as done, so the finally block removes the old folder.
				converted = true;
				return;
				#endregion player save creation
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return;
			}
			finally
			{
				if (converted && Directory.Exists(path))
					Directory.Delete(path, true);
			}
		}

		/// <summary>
		/// Reads only the header of a save file and records path as its file path. Returns null if
		/// opening or parsing fails, which the listing methods then filter out.
		/// </summary>
		KVSSaveInfo GetSaveInfo(string path)
		{
			DateTime lastWriteTime = File.GetLastWriteTime(path);
			try
			{
				using (var stream = new FileStream(path, FileMode.Open))
				using (var reader = new BinaryReader(stream))
				{
					KVSSaveInfo newSave = new KVSSaveInfo(path, reader);
					stream.Close();
					return newSave;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Overwrites an existing destination with File.Replace, or moves the file when there is
		/// none yet. Errors are logged, not thrown, so the callers' finally blocks remove any
		/// leftover source file.
		/// </summary>
		void ReplaceFile(string source, string destination)
		{
			try
			{
				if (File.Exists(destination))
					File.Replace(source, destination, null);
				else
					File.Move(source, destination);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		void SerializeMainStore(BinaryWriter writer, List<KVObjectSave> store)
		{
			// An int count followed by each object; DeserializeMainStore reads the same layout.
			writer.Write(store.Count);
			foreach (KVObjectSave obj in store)
				obj.Serialize(writer);
		}

		List<KVObjectSave> DeserializeMainStore(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			List<KVObjectSave> store = new List<KVObjectSave>();
			for (int i = 0; i < count; i++)
				store.Add(KVObjectSave.Deserialize(reader));
			return store;
		}

		void SerializeCommandQueue(BinaryWriter writer, Dictionary<UID, List<KVSerializedCmd>> cmdQueue)
		{
			// Layout: the entry count, then for each entry the uid as a uint, an int command count
			// and the commands themselves.
			writer.Write(cmdQueue.Count());
			foreach (KeyValuePair<UID, List<KVSerializedCmd>> pair in cmdQueue)
			{
				writer.Write((uint)pair.Key);
				writer.Write(pair.Value.Count);
				foreach (KVSerializedCmd cmd in pair.Value)
					cmd.Serialize(writer);
			}
		}

		Dictionary<UID, List<KVSerializedCmd>> DeserializeCommandQueue(BinaryReader reader)
		{
			int dictCount = reader.ReadInt32();
			Dictionary<UID, List<KVSerializedCmd>> cmdQueue = new Dictionary<UID, List<KVSerializedCmd>>();
			for (int i = 0; i < dictCount; i++)
			{
				UID uid = (UID)reader.ReadUInt32();
				List<KVSerializedCmd> cmdList = new List<KVSerializedCmd>();
				// The count is written as an int and read back as a uint; both take the same four
				// bytes.
				uint count = reader.ReadUInt32();
				for (int j = 0; j < count; j++)
					cmdList.Add(KVSerializedCmd.Deserialize(reader));
				// For a duplicate uid, the error is logged and the second list is dropped. Its
				// commands have already been read, so the stream stays aligned.
				if (cmdQueue.ContainsKey(uid))
				{
					Debug.LogError("Duplicate UID in command queues: " + uid);
				}
				else
				{
					cmdQueue[uid] = cmdList;
				}
			}
			return cmdQueue;
		}

		/// <summary>
		/// The save folder is an application folder inside the user's Documents folder, with a
		/// trailing separator.
		/// </summary>
		public KVSSaveLoad()
		{
			SaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar
				+ "TheWildEight" + Path.DirectorySeparatorChar;
		}

		public void AddToRecentServers(Steamworks.CSteamID lobbyID)
		{
			string savePath = RecentServersPath;
			if (!Directory.Exists(SaveDirectory))
				Directory.CreateDirectory(SaveDirectory);

			string tmpPath = savePath + ".temp";
			try
			{
				// Writes only this one lobby id and then replaces the file, so the recents file
				// ends up holding only the latest id.
				using (var stream = new FileStream(tmpPath, FileMode.OpenOrCreate))
				using (var writer = new StreamWriter(stream))
				{
					writer.WriteLine(lobbyID);
				}

				ReplaceFile(tmpPath, savePath);
				return;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				File.Delete(tmpPath);
			}
		}

		public List<Steamworks.CSteamID> GetRecentsServers()
		{
			List<Steamworks.CSteamID> ids = new List<Steamworks.CSteamID>();
			try
			{
				if (Directory.Exists(SaveDirectory))
				{
					// A missing recents file is created empty, which gives an empty list.
					using (var stream = new FileStream(RecentServersPath, FileMode.OpenOrCreate))
					using (var reader = new StreamReader(stream))
					{
						string lobby;
						while ((lobby = reader.ReadLine()) != null)
						{
							// Each line holds one lobby id as a decimal ulong. A line that fails
							// to parse throws, and the ids read up to that point are returned.
							ids.Add((Steamworks.CSteamID)Convert.ToUInt64(lobby));
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return ids;
			}
			return ids;
		}

		/// <summary>
		/// Holds one world object from World.byte, so that buildings and chests can later be
		/// matched to it by uid for their placement and prefab.
		/// </summary>
		class OldObjectData
		{
			public uint UID;
			public Vector3 Position;
			public Vector3 Rotation;
			public string PrefabID;
		}

	}
}
