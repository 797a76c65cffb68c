/*
 * Gives each kind of network data object a small uint number, and maps between that number, a
 * display name and a factory for the matching NetData class. Every NetDataType registers itself
 * from its constructor. It takes the next value of a shared static counter and stores itself in a
 * shared static dictionary under that value, so the static fields at the bottom get their numbers
 * in the order they are initialized. Implicit conversions turn an instance into its number and a
 * number back into the registered instance. Each generic entry builds fresh objects through Create
 * and keeps one reusable instance that TestDeserialize reads into, while the None entry produces
 * null.
 */
using System;
using System.Collections.Generic;
using Transport;

namespace NetObjects
{
    // Basically an enum, but better
    public abstract class NetDataType
    {
        // Non-generic stuff
        public interface INetDataTypeGeneric
        {
            /// <summary>
            /// The reusable instance that TestDeserialize fills. Only the generic entries implement
            /// this interface, so code can reach that instance without knowing the type argument;
            /// None does not expose it.
            /// </summary>
            NetData TestData { get; }
        }

        /// <summary>
        /// Registry key and the value of the uint conversion, set once in the constructor from the
        /// shared counter, so no two instances get the same number.
        /// </summary>
        public readonly uint Type;
        /// <summary>
        /// Display name only. For generic entries it is the simple class name, so it need not be
        /// unique, as the TeleportTerminalData entries below show.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Must stay declared above the static instances: static field initializers run in text
        /// order, so if this came later it would still be null when the first constructor tried to
        /// add to it.
        /// </summary>
        private static Dictionary<uint, NetDataType> s_AllTypes = new Dictionary<uint, NetDataType>();
        /// <summary>
        /// Next number to hand out. Like s_AllTypes it has to be initialized before the instances
        /// below, or its initializer would run afterwards and reset it to 0.
        /// </summary>
        private static uint s_LastUsedType = 0;

        /// <summary>
        /// Lets an instance be used wherever a uint is expected; a null NetDataType throws
        /// NullReferenceException here because Type is read directly.
        /// </summary>
        public static implicit operator uint(NetDataType dataType) { return dataType.Type; }
        /// <summary>
        /// Reverse lookup through the registry, which works only for numbers already handed out.
        /// With just the entries below registered, 0 to 127 succeed and 128 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static implicit operator NetDataType(uint dataType)
        {
            NetDataType result;
            if (!s_AllTypes.TryGetValue(dataType, out result))
                throw new ArgumentOutOfRangeException("Unknown NetDataType: " + dataType);
            return result;
        }

        /// <summary>
        /// For example None prints "(0) NONE" and the next entry prints "(1) NetTransformData".
        /// </summary>
        public override string ToString() { return string.Format("({0}) {1}", Type, Name); }
        /// <summary>
        /// Hashes by number, which no two instances share; Equals is not overridden, so equality is
        /// still by reference.
        /// </summary>
        public override int GetHashCode() { return Type.GetHashCode(); }

        /// <summary>
        /// Returns a new empty data object of this kind, or null for None.
        /// </summary>
        public abstract NetData Create();
        /// <summary>
        /// Reads one object of this kind from reader in the given format and returns it; which
        /// instance comes back is decided by the subclass.
        /// </summary>
        public abstract NetData TestDeserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion);

        public NetDataType(string name)
        {
            // The counter is copied before it is incremented, so the first instance constructed
            // gets 0, the second 1, and so on.
            Type = s_LastUsedType;
            s_LastUsedType++;

            Name = name;

            // The dictionary indexer writes under a key the counter has not produced before, so no
            // earlier entry is replaced, and the uint-to-NetDataType conversion can find this
            // instance from now on.
            s_AllTypes[Type] = this;
        }

        // The actual netDataTypes
        private class NetDataTypeNone : NetDataType
        {
            /// <summary>
            /// Gets number 0 because it is the first static instance initialized.
            /// </summary>
            public NetDataTypeNone() : base("NONE") { }
            /// <summary>
            /// Placeholder kind with no data: both methods return null without touching the reader,
            /// so nothing is read from it.
            /// </summary>
            public override NetData TestDeserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) { return null; }
            public override NetData Create() { return null; }
        }

        // Generic NetDataType that has reference test instance
        private class NetDataTypeGeneric<T> : NetDataType, INetDataTypeGeneric where T : NetData, new()
        {
            /// <summary>
            /// One instance per entry, created with the entry and reused by every TestDeserialize
            /// call.
            /// </summary>
            private readonly T m_TestData;

            public NetData TestData { get { return m_TestData; } }

            /// <summary>
            /// The name comes from the runtime type of a throwaway T, which is T itself, so
            /// SideQuest1.MissileData is named "MissileData" without its qualifier; the second new
            /// T() below is the instance kept.
            /// </summary>
            public NetDataTypeGeneric() : base(new T().GetType().Name)
            {
                m_TestData = new T();
            }
            
            /// <summary>
            /// Overwrites the shared test instance and returns it. A caller that kept the result of
            /// an earlier call sees its contents replaced by the next read; Create is what returns
            /// a separate object.
            /// </summary>
            public override NetData TestDeserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
            {
                m_TestData.Deserialize(reader, formatVersion);
                return m_TestData;
            }
            
            /// <summary>
            /// A separate new T on every call, unlike TestData.
            /// </summary>
            public override NetData Create() { return new T(); }
        }

		/// <summary>
		/// Numbers follow this order, starting at 0 here and counting one per line: NetTranfsorm is
		/// 1 and MissleData is 13. Inserting, removing or reordering entries shifts the number of
		/// every later entry, and so changes what any stored uint converts back to.
		/// </summary>
		public static NetDataType None = new NetDataTypeNone();
        public static NetDataType NetTranfsorm = new NetDataTypeGeneric<NetTransformData>();
		public static NetDataType StatHolder = new NetDataTypeGeneric<StatHolderData>();
		public static NetDataType ObjectModel = new NetDataTypeGeneric<ObjectModelData>();
		public static NetDataType Actor = new NetDataTypeGeneric<ActorData>();
		public static NetDataType BaseResource = new NetDataTypeGeneric<BaseResourceData>();
		public static NetDataType StoneResource = new NetDataTypeGeneric<StoneResourceData>();
		public static NetDataType TileTemplate = new NetDataTypeGeneric<TileTemplateData>();
		public static NetDataType NetSubidentityManager = new NetDataTypeGeneric<NetSubIdentityManagerData>();
		public static NetDataType Buildable = new NetDataTypeGeneric<BuildableData>();
		public static NetDataType Building = new NetDataTypeGeneric<BuildingData>();
		public static NetDataType CreatureDirectFollower = new NetDataTypeGeneric<CreatureDirectFollowerData>();
		public static NetDataType ItemModel = new NetDataTypeGeneric<ItemModelData>();
		/// <summary>
		/// Field name and type name differ here; the registered Name comes from the type and is
		/// "MissileData".
		/// </summary>
		public static NetDataType MissleData = new NetDataTypeGeneric<SideQuest1.MissileData>();
		public static NetDataType CollapseData = new NetDataTypeGeneric<SideQuest1.CollapseData>();
		public static NetDataType Bag = new NetDataTypeGeneric<BagData>();
		public static NetDataType AIWalker = new NetDataTypeGeneric<AIWalkerData>();
		public static NetDataType Creature = new NetDataTypeGeneric<CreatureHolderData>();
		public static NetDataType Player = new NetDataTypeGeneric<PlayerData>();
		public static NetDataType PlayerBuildings = new NetDataTypeGeneric<PlayerBuildingsData>();
        public static NetDataType BlizzardSpawner = new NetDataTypeGeneric<BlizzardSpawnerData>();
        public static NetDataType ThrowTrigger = new NetDataTypeGeneric<ThrowTriggerData>();
        public static NetDataType AIPhantom = new NetDataTypeGeneric<AIPhantomData>();
        public static NetDataType Garden = new NetDataTypeGeneric<GardenData>();
        public static NetDataType DayNight = new NetDataTypeGeneric<DayNightData>();
        public static NetDataType HubDayCounter = new NetDataTypeGeneric<HubDayCounterData>();
        public static NetDataType AuraHolder = new NetDataTypeGeneric<AuraHolderData>();
        public static NetDataType Equipment = new NetDataTypeGeneric<EquipmentData>();
        public static NetDataType Inventory = new NetDataTypeGeneric<InventoryData>();
        public static NetDataType PlayerInventory = new NetDataTypeGeneric<PlayerInventoryData>();
        public static NetDataType MindSystem = new NetDataTypeGeneric<MindSystemData>();
        public static NetDataType Control = new NetDataTypeGeneric<ControlData>();
        public static NetDataType PlayerControl = new NetDataTypeGeneric<PlayerControlData>();
        public static NetDataType Broadcaster = new NetDataTypeGeneric<BroadcasterData>();
        public static NetDataType ServerDirector = new NetDataTypeGeneric<ServerDirectorData>();
        public static NetDataType QuestStorage = new NetDataTypeGeneric<QuestStorageData>();
        public static NetDataType Sound = new NetDataTypeGeneric<SoundData>();
        public static NetDataType PlayerCreatures = new NetDataTypeGeneric<PlayerCreaturesData>();
        public static NetDataType PlayerExperience = new NetDataTypeGeneric<PlayerExperienceData>();
        public static NetDataType PlayerSkills = new NetDataTypeGeneric<PlayerSkillsData>();
        public static NetDataType PlayerStateController = new NetDataTypeGeneric<PlayerStateControllerData>();
        public static NetDataType Respawner = new NetDataTypeGeneric<RespawnerData>();
        public static NetDataType LauraSpeaker = new NetDataTypeGeneric<SideQuest4.LauraSpeakerData>();
        public static NetDataType LauraTurret = new NetDataTypeGeneric<SideQuest4.LauraTurretData>();
        public static NetDataType WorldState = new NetDataTypeGeneric<WorldStateData>();
        public static NetDataType TransactionTester = new NetDataTypeGeneric<TransactionTesterData>();
        public static NetDataType TransitSystem = new NetDataTypeGeneric<TransitSystemData>();
        public static NetDataType InventoryGUI = new NetDataTypeGeneric<InventoryGUIData>();
        public static NetDataType MapObjectBehaviour = new NetDataTypeGeneric<MapObjectBehaviourData>();
        public static NetDataType FetchQuestItemTaker = new NetDataTypeGeneric<FetchQuestItemTakerData>();
        public static NetDataType MapController = new NetDataTypeGeneric<MapControllerData>();
        public static NetDataType WeatherController = new NetDataTypeGeneric<WeatherControllerData>();
        public static NetDataType SteamAchievements = new NetDataTypeGeneric<SteamAchievementsData>();
        public static NetDataType Burner = new NetDataTypeGeneric<BurnerData>();
        public static NetDataType Usable = new NetDataTypeGeneric<UsableData>();
        public static NetDataType UsableBehaviour = new NetDataTypeGeneric<UsableBehaviourData>();
        public static NetDataType LightsPanel = new NetDataTypeGeneric<LightsPanelData>();
        public static NetDataType OpenMap = new NetDataTypeGeneric<WildBunker.OpenMapData>();
        public static NetDataType Terminal = new NetDataTypeGeneric<TerminalData>();
        public static NetDataType ActivatableTerminal = new NetDataTypeGeneric<ActivatableTerminalData>();
        public static NetDataType DarkMatterTerminal = new NetDataTypeGeneric<SideQuest8.DarkMatterTimeData>();
        public static NetDataType EnemySpawnerData = new NetDataTypeGeneric<EnemySpawnerData>();
        public static NetDataType MegafonObjectData = new NetDataTypeGeneric<SideQuest8.MegafonObjectData>();
        public static NetDataType Activator = new NetDataTypeGeneric<ActivatorData>();
        public static NetDataType Lowralralia = new NetDataTypeGeneric<SideQuest11.LowralraliaData>();
        public static NetDataType BigGatesTerminal = new NetDataTypeGeneric<SideQuest4.BigGatesTerminalData>();
        public static NetDataType ElectroGeneratorTerminal = new NetDataTypeGeneric<ElectroGeneratorTerminalData>();
        public static NetDataType GateTerminal = new NetDataTypeGeneric<SideQuest7.GateTerminalData>();
        public static NetDataType ScrapSourceTerminal = new NetDataTypeGeneric<ScrapSourceTerminalData>();
        public static NetDataType GeneratorConsumer = new NetDataTypeGeneric<GeneratorConsumerData>();
        public static NetDataType GhoulmannScript = new NetDataTypeGeneric<GhoulmannScriptData>();
        public static NetDataType HubMusicPlay = new NetDataTypeGeneric<Hub.HubMusicPlayData>();
        public static NetDataType LauraCoreTerminal = new NetDataTypeGeneric<SideQuest4.LauraCoreTerminalData>();
        public static NetDataType LauraTerminal = new NetDataTypeGeneric<SideQuest4.LauraTerminalData>();
        public static NetDataType MedicalBed = new NetDataTypeGeneric<MedicalBedData>();
        public static NetDataType S2GeneratorScript = new NetDataTypeGeneric<S2GeneratorScriptData>();
        public static NetDataType StationDoorTerminal = new NetDataTypeGeneric<Hub.StationDoorTerminalData>();
        public static NetDataType Chat = new NetDataTypeGeneric<ChatData>();
        public static NetDataType DoorData = new NetDataTypeGeneric<DoorData>();
        public static NetDataType CollapseObserverData = new NetDataTypeGeneric<SideQuest1.CollapseObserverData>();
        public static NetDataType AIGuardData = new NetDataTypeGeneric<AIGuardData>();
        /// <summary>
        /// Gets 81, and the M4Lab TeleportTerminalData entry gets 111. Both carry the Name
        /// "TeleportTerminalData", so only Type tells them apart.
        /// </summary>
        public static NetDataType S11TeleportTerminalData = new NetDataTypeGeneric<SideQuest11.TeleportTerminalData>();
        public static NetDataType QuestItemStorage = new NetDataTypeGeneric<QuestItemStorageData>();
        public static NetDataType QuestTracker = new NetDataTypeGeneric<QuestTrackerData>();
        public static NetDataType TutorialHintSystem = new NetDataTypeGeneric<TutorialHintSystemData>();
        public static NetDataType BlobData = new NetDataTypeGeneric<BlobData>();
        public static NetDataType FetchQuestBubblesTrigger = new NetDataTypeGeneric<FetchQuestBubblesTriggerData>();
        public static NetDataType SpoilageControllerData = new NetDataTypeGeneric<SpoilageControllerData>();
        public static NetDataType WendigoQuestBehaviourData = new NetDataTypeGeneric<WendigoQuestBehaviourData>();
        public static NetDataType WendigoSpawnerData = new NetDataTypeGeneric<WendigoSpawnerData>();
        public static NetDataType LockableTerminalData = new NetDataTypeGeneric<LockableTerminalData>();
        public static NetDataType WendigoVoiceTriggerData = new NetDataTypeGeneric<WendigoVoiceTriggerData>();
        public static NetDataType ExplosiveJunkpileData = new NetDataTypeGeneric<ExplosiveJunkpileData>();
        public static NetDataType NewTerminalData = new NetDataTypeGeneric<NewTerminalData>();
        public static NetDataType BarrelFlameZoneData = new NetDataTypeGeneric<BarrelFlameZoneData>();
        public static NetDataType NewBarrelFlameZoneData = new NetDataTypeGeneric<NewBarrelFlameZoneData>();
        public static NetDataType PlayerTinkeringControllerData = new NetDataTypeGeneric<PlayerTinkeringControllerData>();
        public static NetDataType IsaacData = new NetDataTypeGeneric<IsaacData>();
        public static NetDataType LockableBehaviourData = new NetDataTypeGeneric<LockableBehaviourData>();
        public static NetDataType VaultData = new NetDataTypeGeneric<VaultData>();
        public static NetDataType HologrammControllerData = new NetDataTypeGeneric<HologrammControllerData>();
        public static NetDataType HologramObstacleCourseData = new NetDataTypeGeneric<HologramObstacleCourseData>();
        public static NetDataType Q14CarTerminalData = new NetDataTypeGeneric<Q14CarTerminalData>();
        public static NetDataType Q17PeriscopeData = new NetDataTypeGeneric<Q17PeriscopeData>();
        public static NetDataType Q17TorpedoTerminalData = new NetDataTypeGeneric<Q17TorpedoTerminalData>();
        public static NetDataType GabrielRadioData = new NetDataTypeGeneric<GabrielRadioData>();
        public static NetDataType M4MutantSpawnerData = new NetDataTypeGeneric<M4Lab.MutantSpawnerData>();
        public static NetDataType TurretData = new NetDataTypeGeneric<SideQuest1.TurretData>();
        public static NetDataType TurretFinalData = new NetDataTypeGeneric<TurretFinalData>();
        public static NetDataType FinalLaboratorySystemData = new NetDataTypeGeneric<FinalLaboratorySystemData>();
        public static NetDataType ChamberRoomTerminalData = new NetDataTypeGeneric<M4Lab.ChamberRoomTerminalData>();
        public static NetDataType TeleportTerminalData = new NetDataTypeGeneric<M4Lab.TeleportTerminalData>();
        public static NetDataType NewTutorialData = new NetDataTypeGeneric<NewTutorialData>();
        public static NetDataType CrystalResourceTerminalData = new NetDataTypeGeneric<CrystalResourceTerminalData>();
        public static NetDataType SubtitlesTriggerData = new NetDataTypeGeneric<SubtitlesTriggerData>();
        public static NetDataType GabrielManTerminalData = new NetDataTypeGeneric<GabrielManTerminalData>();
        public static NetDataType SentinelDataHolderData = new NetDataTypeGeneric<SentinelDataHolderData>();
        public static NetDataType CreatureDelayedDeathData = new NetDataTypeGeneric<CreatureDelayedDeathData>();
        public static NetDataType GhoulmannTerminalData = new NetDataTypeGeneric<GhoulmannTerminalData>();
        public static NetDataType LeversPuzzleControllerData = new NetDataTypeGeneric<LeversPuzzleControllerData>();
        public static NetDataType TripwireTrapData = new NetDataTypeGeneric<TripwireTrapData>();
        public static NetDataType DoorTeleportTerminalData = new NetDataTypeGeneric<DoorTeleportTerminalData>();
        public static NetDataType MultirevTeleporterTerminalData = new NetDataTypeGeneric<MultirevTeleporterTerminalData>();
        public static NetDataType RopewayBrokenElementData = new NetDataTypeGeneric<RopewayBrokenElementData>();
        public static NetDataType TapeRecorderTerminalData = new NetDataTypeGeneric<TapeRecorderTerminalData>();
        public static NetDataType LauraEntranceTerminalData = new NetDataTypeGeneric<LauraEntranceTerminalData>();
        public static NetDataType Q8MainDoorTerminalData = new NetDataTypeGeneric<Q8MainDoorTerminalData>();
        /// <summary>
        /// Last entry, number 127. A new kind added after this line takes 128 and leaves every
        /// earlier number as it is.
        /// </summary>
        public static NetDataType PeopleCounterData = new NetDataTypeGeneric<PeopleCounterData>();
	}
}
