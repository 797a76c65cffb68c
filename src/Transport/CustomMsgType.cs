/*
 * Gives every game network message a small numeric code and keeps a registry that maps each code
 * back to its message descriptor. Each static readonly field builds a descriptor, and the
 * constructor takes the next code from a shared counter and stores the descriptor in a shared
 * dictionary, so codes follow declaration order starting at 48. The three private subclasses only
 * fix which pair of Client and Server flags goes to the base constructor. Implicit conversions
 * turn a descriptor into its short code and turn a received short back into its descriptor, giving
 * null for codes nobody registered. Codes come from position, so adding, removing or reordering
 * fields renumbers every message declared after the change.
 */
using System.Collections.Generic;

namespace Transport
{
    /// <summary>
    /// Information about messages that the game is sending.
    /// </summary>
    /// <remarks>
    /// Follows UnityEngine.Networking.MsgType.
    /// </remarks>
    public class CustomMsgType
    {
        /// <summary>
        /// Registry keyed by numeric code and filled by the constructor. It has to be declared
        /// above every message field. Static initializers run in text order, so if it came later it
        /// would still be null when the first descriptor's constructor tried to store itself, and
        /// type initialization would fail.
        /// </summary>
        private static Dictionary<short, CustomMsgType> s_AllTypes = new Dictionary<short, CustomMsgType>();
        /// <summary>
        /// Holds the last code handed out; the constructor increments it first, so the first
        /// descriptor gets 48. It must also be initialized before any message field. Otherwise the
        /// first constructors would count up from 0, and this initializer would then reset the
        /// counter to 47, handing later messages codes that are already in use.
        /// </summary>
        private static short s_LastUsedType = 47;

        #region StandardMessages
        /// <summary>
        /// This is the first descriptor created, so Ping gets code 48, Pong 49 and ClientHandshake
        /// 50, and this region ends with CompressedMessage at 63. The codes of two peers only agree
        /// when both were built from the same field order.
        /// </summary>
        public static readonly CustomMsgType Ping                   = new ClientMsgType("Ping");
        public static readonly CustomMsgType Pong                   = new ServerMsgType("Pong");
        /// <summary>
        /// The subclass chosen on each line sets only the two flags; the code depends purely on
        /// position, so ClientHandshake would still be 50 whichever subclass built it.
        /// </summary>
        public static readonly CustomMsgType ClientHandshake        = new ServerMsgType("ClientHandshake");
        public static readonly CustomMsgType CharacterSelected      = new ServerMsgType("CharacterSelected");
        public static readonly CustomMsgType UpdSelectedChars       = new ClientMsgType("UpdSelectedChars");
        public static readonly CustomMsgType CharacterCreateRequest = new ServerMsgType("CharacterCreateRequest");
        /// <summary>
        /// The field name and the description string do not have to match; here the field carries a
        /// suffix the description lacks. Only the Type code links a message to its descriptor.
        /// </summary>
        public static readonly CustomMsgType HandshakeResponseMsg   = new ClientMsgType("HandshakeResponse");
        public static readonly CustomMsgType PlayerCreated          = new ClientMsgType("PlayerCreated");
        /// <summary>
        /// Description strings are returned only by ToString and play no part in numbering or
        /// lookup. A description that is spelled differently from its field name, as on this line,
        /// therefore changes nothing about the code sent.
        /// </summary>
        public static readonly CustomMsgType PlayerResurrectCmdMsg = new ClientServerMsgType("PlayerRessurectCmdMsg");
        public static readonly CustomMsgType ShowSubtitlesCmd       = new ClientServerMsgType("ShowSubtitlesCmd");
        public static readonly CustomMsgType ClientInfoUpdated      = new ClientMsgType("ClientInfoUpdated");
        public static readonly CustomMsgType ClientInfoRemoved      = new ClientMsgType("ClientInfoRemoved");
        public static readonly CustomMsgType SetSurvivedDaysCmd     = new ClientServerMsgType("SetSurvivedDaysCmd");
        public static readonly CustomMsgType ConnectSecondary       = new ClientMsgType("ConnectSecondary");
        public static readonly CustomMsgType ReplaceConnection      = new ServerMsgType("ReplaceConnection");
        /// <summary>
        /// Last entry of the first region, code 63. Adding a message anywhere above this point
        /// would move CompressedMessage and everything after it up by one.
        /// </summary>
        public static readonly CustomMsgType CompressedMessage      = new ServerMsgType("CompressedMessage");
        #endregion

        #region World Update Messages
        /// <summary>
        /// Numbering carries on from the previous region because region markers have no effect at
        /// run time. ClientObjectCreateRequest therefore gets 64, and each following line gets one
        /// more.
        /// </summary>
        public static readonly CustomMsgType ClientObjectCreateRequest         = new ServerMsgType("ClientObjectCreateRequest");
        public static readonly CustomMsgType ServerObjectCreateRequest         = new ServerMsgType("ServerObjectCreateRequest");
        public static readonly CustomMsgType ObjectCreateResponse              = new ClientMsgType("ObjectCreateResponse");
        public static readonly CustomMsgType ObjectDeleteRequest               = new ServerMsgType("ObjectDeleteRequest");
        public static readonly CustomMsgType ObjectDeleteResponse              = new ClientMsgType("ObjectDeleteResponse");
        public static readonly CustomMsgType ObjectChangeRequest               = new ServerMsgType("ObjectChangeRequest");
        /// <summary>
        /// Plain and compressed variants are separate descriptors with consecutive codes, 69 for
        /// this one after ObjectChangeRequest at 68. A receiver tells them apart only by the code.
        /// </summary>
        public static readonly CustomMsgType ObjectChangeRequestCompressed     = new ServerMsgType("ObjectChangeRequestCompressed");
        public static readonly CustomMsgType ObjectAssignOwnerRequest          = new ServerMsgType("ObjectAssignOwnerRequest");
        public static readonly CustomMsgType PlayerRemovedMsg                  = new ClientMsgType("PlayerRemovedMsg");
        public static readonly CustomMsgType KickPlayerMsg                     = new ClientMsgType("KickPlayerMsg");
        public static readonly CustomMsgType UpdateGameInfo                    = new ClientMsgType("UpdateGameInfo");
        public static readonly CustomMsgType ObjectPutToSleep                  = new ClientMsgType("ObjectPutToSleep");
        public static readonly CustomMsgType RequestObjectsMsg                 = new ServerMsgType("RequestObjectsMsg");
        public static readonly CustomMsgType ResponseObjectsMsg                = new ClientMsgType("ResponseObjectsMsg");
        public static readonly CustomMsgType ObjectCreateUpdate                = new ClientMsgType("ObjectCreateUpdate");
        public static readonly CustomMsgType ObjectHideUpdate                  = new ClientMsgType("ObjectHideUpdate");
        public static readonly CustomMsgType ObjectDeleteUpdate                = new ClientMsgType("ObjectDeleteUpdate");
        public static readonly CustomMsgType ObjectChangeUpdate                = new ClientMsgType("ObjectChangeUpdate");
        public static readonly CustomMsgType ObjectChangeUpdateCompressed      = new ClientMsgType("ObjectChangeUpdateCompressed");
        /// <summary>
        /// Built with both flags set, unlike the request and response pairs around it, which each
        /// set exactly one flag.
        /// </summary>
        public static readonly CustomMsgType ObjectResendRequest               = new ClientServerMsgType("ObjectResendRequest");
        public static readonly CustomMsgType UIDReserve                        = new ClientMsgType("UIDReserve");
        public static readonly CustomMsgType CmdResponse                       = new ServerMsgType("CmdResponse");
        public static readonly CustomMsgType ObjectAuthorityUpdate             = new ClientMsgType("ObjectAuthorityUpdate");
        public static readonly CustomMsgType PlayerVisibilityUpdate            = new ServerMsgType("PlayerVisibilityUpdate");
        public static readonly CustomMsgType HostWishToDisconnect              = new ClientMsgType("HostWishToDisconnect");
        public static readonly CustomMsgType NetTransformUpdate                = new ClientServerMsgType("NetTransformUpdate");
        public static readonly CustomMsgType AnimationStateUpdate              = new ClientServerMsgType("AnimationStateUpdate");
        public static readonly CustomMsgType AnimationParametersUpdate         = new ClientServerMsgType("AnimationParametersUpdate");
        public static readonly CustomMsgType AnimationTriggerUpdate            = new ClientServerMsgType("AnimationTriggerUpdate");
        public static readonly CustomMsgType AnimationResetTriggerUpdate       = new ClientServerMsgType("AnimationResetTriggerUpdate");
        public static readonly CustomMsgType BroadcasterRegisterCmd            = new ClientServerMsgType("BroadcasterRegisterCmd");
        public static readonly CustomMsgType RequestSaveLoadData               = new ServerMsgType("RequestSaveLoadData");
        public static readonly CustomMsgType ResponseSaveLoadData              = new ClientMsgType("ResponseSaveLoadData");
        public static readonly CustomMsgType TransactionStartRequest           = new ServerMsgType("TransactionStartRequest");
        public static readonly CustomMsgType TransactionStartResponse          = new ClientMsgType("TransactionStartResponse");
        public static readonly CustomMsgType TransactionFinishRequest          = new ServerMsgType("TransactionFinishRequest");
        public static readonly CustomMsgType LockableTerminalSetLockCmd        = new ServerMsgType("LockableTerminalSetLockCmd");
        public static readonly CustomMsgType LockableTerminalSetLockRpc        = new ServerMsgType("LockableTerminalSetLockRpc");
        public static readonly CustomMsgType ObjModelDieRpc                    = new ClientServerMsgType("ObjModelDieRpc");
        public static readonly CustomMsgType ObjModelDieCmd                    = new ClientServerMsgType("ObjModelDieCmd");
        public static readonly CustomMsgType ObjModelHitCmd                    = new ClientServerMsgType("ObjModelHitCmd");
        public static readonly CustomMsgType ObjModelThrowHitCmd               = new ClientServerMsgType("ObjModelThrowHitCmd");
        public static readonly CustomMsgType ObjModelGetHitCmd                 = new ClientServerMsgType("ObjModelGetHitCmd");
        public static readonly CustomMsgType ObjModelGetHitRpc                 = new ClientServerMsgType("ObjModelGetHitRpc");
        public static readonly CustomMsgType ItemModelThrowCmd                 = new ClientServerMsgType("ItemModelThrowCmd");
        public static readonly CustomMsgType BagAddDropCmd                     = new ClientServerMsgType("BagAddDropCmd");
        public static readonly CustomMsgType BagDropLootCmd                    = new ClientServerMsgType("BagDropLootCmd");
        public static readonly CustomMsgType InvEatResourceCmd                 = new ClientServerMsgType("InvEatResourceCmd");
        public static readonly CustomMsgType InvAddScrapCmd                    = new ClientServerMsgType("InvAddScrapCmd");
        public static readonly CustomMsgType SpoilageControllerAllowToSpoilingCmd = new ClientServerMsgType("SpoilageControllerAllowToSpoilingCmd");
        public static readonly CustomMsgType ActorAddAuraCmd                       = new ClientServerMsgType("ActorAddAuraCmd");
        public static readonly CustomMsgType ActorRemoveAuraCmd                    = new ClientServerMsgType("ActorRemoveAuraCmd");
        public static readonly CustomMsgType ActorClearAurasCmd                    = new ClientServerMsgType("ActorClearAurasCmd");
        public static readonly CustomMsgType ActorActivateEffectCmd                = new ClientServerMsgType("ActorActivateEffectCmd");
        public static readonly CustomMsgType ActorAddEffectCmd                     = new ClientServerMsgType("ActorAddEffectCmd");
        public static readonly CustomMsgType ActorRemoveEffectCmd                  = new ClientServerMsgType("ActorRemoveEffectCmd");
        public static readonly CustomMsgType ActorAddEffectRpc                     = new ClientServerMsgType("ActorAddEffectRpc");
        public static readonly CustomMsgType ActorShowNotificationsRpc             = new ClientServerMsgType("ActorShowNotificationsRpc");
        public static readonly CustomMsgType ActorRemoveEffectRpc                  = new ClientServerMsgType("ActorRemoveEffectRpc");
        public static readonly CustomMsgType HubTurnOnCmd                          = new ClientServerMsgType("HubTurnOnCmd");
        public static readonly CustomMsgType GardenChangedRpcMsg                   = new ClientServerMsgType("GardenChangedRpcMsg");
        public static readonly CustomMsgType HubSetVisitedCmdMsg                   = new ClientServerMsgType("HubSetVisitedCmdMsg");
        public static readonly CustomMsgType TameCmdMsg                            = new ClientServerMsgType("TameCmdMsg");
        /// <summary>
        /// The field name ends in Cmd but the description ends in Rpc. Anything built on ToString
        /// will show the description text, while the numeric code is unaffected.
        /// </summary>
        public static readonly CustomMsgType SetCreatureOwnerUidCmd                = new ClientServerMsgType("SetCreatureOwnerUidRpc");
        public static readonly CustomMsgType SetFollowerTargetCmdMsg               = new ClientServerMsgType("SetFollowerTargetCmdMsg");
        public static readonly CustomMsgType SetDataSatietyCmdMsg                  = new ClientServerMsgType("SetDataSatietyCmdMsg");
        public static readonly CustomMsgType SetFollowerToCreatureCmdMsg           = new ClientServerMsgType("SetFollowerToCreatureCmd");
        public static readonly CustomMsgType SetCanBeDomisticatedRpcMsg            = new ClientServerMsgType("SetCanBeDomisticatedRpcMsg");
        public static readonly CustomMsgType SetCreatureFriendlyFireCmd            = new ClientServerMsgType("SetCreatureFriendlyFireCmd");
        public static readonly CustomMsgType CreatureSkillRpcMsg                   = new ClientServerMsgType("CreatureSkillRpcMsg");
        public static readonly CustomMsgType YetiSkillRpc                          = new ClientServerMsgType("YetiSkillRpcMsg");
        public static readonly CustomMsgType YetiRoarRpc                           = new ClientServerMsgType("YetiRoarRpcMsg");
        public static readonly CustomMsgType YetiCreateBlockRpc                    = new ClientServerMsgType("YetiCreateBlockRpcMsg");
        public static readonly CustomMsgType WendigoTeleportingRpc                 = new ClientServerMsgType("WendigoTeleportingRpc");
        public static readonly CustomMsgType SpeechRpcMsg                          = new ClientServerMsgType("SpeechRpcMsg");
        public static readonly CustomMsgType ThinkCmdMsg                           = new ClientServerMsgType("ThinkCmdMsg");
        /// <summary>
        /// Another case where the field name and the description differ. A search by description
        /// text will not find the field name, and the reverse is also true.
        /// </summary>
        public static readonly CustomMsgType UpdateStationDataCmd                  = new ClientServerMsgType("SetDestinationActiveCmd");
        public static readonly CustomMsgType OpenTileCmdMsg                        = new ClientServerMsgType("OpenTileCmdMsg");
        public static readonly CustomMsgType RegisterOrUpdateMapObjectCmdMsg       = new ClientServerMsgType("RegisterMapObjectCmdMsg");
        public static readonly CustomMsgType UnregisterMapObjectCmdMsg             = new ClientServerMsgType("UnregisterMapObjectCmdMsg");
        public static readonly CustomMsgType TrackMapObjectCmd               = new ClientServerMsgType("TrackMapObjectCmd");
        public static readonly CustomMsgType ShowDeathPlaceIconCmd         = new ClientServerMsgType("ShowDeathPlaceIconCmd");
        public static readonly CustomMsgType RegisterOrUpdateCustomMarkCmdMsg      = new ClientServerMsgType("RegisterOrUpdateCustomMarkCmdMsg");
        public static readonly CustomMsgType BurnerSnuffOutCmd                     = new ClientServerMsgType("BurnerSnuffOutCmd");
        public static readonly CustomMsgType ItemRoastedRpc                        = new ClientServerMsgType("ItemRoastedRpc");
        public static readonly CustomMsgType ItemRoastedCmd                        = new ClientServerMsgType("ItemRoastedCmd");
        public static readonly CustomMsgType OpenOrCloseBuildingCmdMsg             = new ClientServerMsgType("OpenBuildingCmdMsg");
        public static readonly CustomMsgType AddOrRemoveUserCmdMsg                 = new ClientServerMsgType("AddOrRemoveUserCmdMsg");
        public static readonly CustomMsgType ChangeCustomNameCmd                   = new ClientServerMsgType("ChangeCustomNameCmd");
        public static readonly CustomMsgType LockBuildingCmd                       = new ClientServerMsgType("LockBuildingCmd");
        public static readonly CustomMsgType UpgradeBuildingCmd                    = new ClientServerMsgType("UpgradeBuildingCmd");
        public static readonly CustomMsgType BuildingUpgradedRpc                   = new ClientServerMsgType("BuildingUpgradedRpc");
        public static readonly CustomMsgType UsablePerformCmd                      = new ClientServerMsgType("UsablePerformCmd");
        public static readonly CustomMsgType UsablePerformWithItemCmd              = new ClientServerMsgType("UsablePerformWithItemCmd");
        public static readonly CustomMsgType UsablePerformRpc                      = new ClientServerMsgType("UsablePerformRpc");
        public static readonly CustomMsgType UsablePerformWithItemRpc              = new ClientServerMsgType("UsablePerformWithItemRpc");
        public static readonly CustomMsgType TerminalSetStateCmd                   = new ClientServerMsgType("TerminalSetStateCmd");
        public static readonly CustomMsgType TerminalPerformRpc                    = new ClientServerMsgType("TerminalPerformRpc");
        public static readonly CustomMsgType TerminalDisablePopupCmd               = new ClientServerMsgType("TerminalDisablePopupCmd ");
        public static readonly CustomMsgType EmptyUsablePerformRpc                 = new ClientServerMsgType("EmptyUsablePerformRpc");
        public static readonly CustomMsgType NewTerminalVisualEnterRpc             = new ClientServerMsgType("NewTerminalVisualEnterRpc");
        public static readonly CustomMsgType NewTerminalVisualPerformRpc           = new ClientServerMsgType("NewTerminalVisualPerformRpc");
        public static readonly CustomMsgType NewTerminalVisualPerformWithItemRpc   = new ClientServerMsgType("NewTerminalVisualPerformWithItemRpc");
        public static readonly CustomMsgType NewTerminalVisualExitRpc              = new ClientServerMsgType("NewTerminalVisualExitRpc");
        public static readonly CustomMsgType NewTerminalSetStateCmd                = new ClientServerMsgType("NewTerminalSetStateCmd");
        public static readonly CustomMsgType NewTerminalShowPopupRpc               = new ClientServerMsgType("NewTerminalShowPopupRpc");
        public static readonly CustomMsgType ActivatableTerminalActivateCmd        = new ClientServerMsgType("ActivatableTerminalActivateCmd");
        public static readonly CustomMsgType HubMusicButtonCmd                     = new ClientServerMsgType("HubMusicButtonCmd");
        public static readonly CustomMsgType S2GeneratorSetEntitiesCmd             = new ClientServerMsgType("S2GeneratorSetEntitiesCmd");
        public static readonly CustomMsgType BigGatesTerminalOpenedCmd             = new ClientServerMsgType("BigGatesTerminalOpenedCmd");
        public static readonly CustomMsgType LauraSayCmd                           = new ClientServerMsgType("LauraSayCmd");
        public static readonly CustomMsgType LauraSayTriggerCmd                    = new ClientServerMsgType("LauraSayTriggerCmd");
        public static readonly CustomMsgType LauraEmergencyCmd                     = new ClientServerMsgType("LauraEmergencyCmd");
        public static readonly CustomMsgType LauraEmergencyRpc                     = new ClientServerMsgType("LauraEmergencyRpc");
        public static readonly CustomMsgType LauraActivateTurretsCmd               = new ClientServerMsgType("LauraActivateTurretsCmd");
        public static readonly CustomMsgType LauraEnergyBlockCmd                   = new ClientServerMsgType("LauraEnergyBlockCmd");
        public static readonly CustomMsgType LauraDeactivateCmd                    = new ClientServerMsgType("LauraDeactivateCmd");
        public static readonly CustomMsgType LauraDeactivateRpc                    = new ClientServerMsgType("LauraDeactivateRpc");
        public static readonly CustomMsgType LauraEntryTriggerCmd                  = new ClientServerMsgType("LauraEntryTriggerCmd");
        public static readonly CustomMsgType LauraTurretEmptyCmd                   = new ClientServerMsgType("LauraTurretEmptyCmd");
        public static readonly CustomMsgType LauraTurretTriggerCmd                 = new ClientServerMsgType("LauraTurretTriggerCmd");
        public static readonly CustomMsgType LauraTurretShotRpc                    = new ClientServerMsgType("LauraTurretShotRpc");
        public static readonly CustomMsgType GeneratorLightOnCmd                   = new ClientServerMsgType("GeneratorLightOnCmd");
        public static readonly CustomMsgType EnemySpawnerAddEnemyCmd               = new ClientServerMsgType("EnemySpawnerAddEnemyCmd");
        public static readonly CustomMsgType DarkMatterAlertCmd                    = new ClientServerMsgType("DarkMatterAlertCmd");
        public static readonly CustomMsgType DarkMatterSpecialOpenRpc              = new ClientServerMsgType("DarkMatterSpecialOpenRpc");
        public static readonly CustomMsgType DarkMatterSpecialErrorRpc             = new ClientServerMsgType("DarkMatterSpecialErrorRpc");
        public static readonly CustomMsgType GardenerPerformRpc                    = new ClientServerMsgType("GardenerPerformRpc");
        public static readonly CustomMsgType ShowFetchQuestBubblesCmd              = new ClientServerMsgType("ShowFetchQuestBubblesCmd");
        public static readonly CustomMsgType ShowFetchQuestBubblesRpc              = new ClientServerMsgType("ShowFetchQuestBubblesRpc");
        public static readonly CustomMsgType ScrapSourceBackMappingsCmd            = new ClientServerMsgType("ScrapSourceBackMappingsCmd");
        public static readonly CustomMsgType ScrapSourceInterruptSearchingCmd      = new ClientServerMsgType("ScrapSourceInterruptSearchingCmd");
        public static readonly CustomMsgType AchievCounterUpdatedCmd               = new ClientServerMsgType("AchievCounterUpdatedCmd");
        public static readonly CustomMsgType SoundPlayCmd                          = new ClientServerMsgType("SoundPlayCmd");
        public static readonly CustomMsgType SoundPlayRpc                          = new ClientServerMsgType("SoundPlayRpc");
        public static readonly CustomMsgType SoundStopCmd                          = new ClientServerMsgType("SoundStopCmd");
        public static readonly CustomMsgType SoundStopRpc                          = new ClientServerMsgType("SoundStopRpc");
        public static readonly CustomMsgType VisualEffectPlayCmd                   = new ClientServerMsgType("VisualEffectPlayCmd");
        public static readonly CustomMsgType VisualEffectPlayRpc                   = new ClientServerMsgType("VisualEffectPlayRpc");
        public static readonly CustomMsgType NotifyEventCmd                        = new ClientServerMsgType("NotifyEventCmd");
        public static readonly CustomMsgType QuestItemUpdateRpc                    = new ClientServerMsgType("QuestItemReceivedRpc");
        public static readonly CustomMsgType QuestStepCompleteRpc                  = new ClientServerMsgType("QuestStepCompleteRpc");
        public static readonly CustomMsgType QuestStateChangeRpc                   = new ClientServerMsgType("QuestStateChangeRpc");
        public static readonly CustomMsgType QuestItemUpdateCmd                    = new ClientServerMsgType("QuestItemUpdateCmd");
        public static readonly CustomMsgType ForceChangeQuestStateCmd              = new ClientServerMsgType("ForceChangeQuestStateCmd");
        public static readonly CustomMsgType GarbageRpc                            = new ClientServerMsgType("GarbageRpc");
        public static readonly CustomMsgType MedicalBedStateCmd                    = new ClientServerMsgType("MedicalBedStateCmd");
        public static readonly CustomMsgType SleepingStateCmd                      = new ClientServerMsgType("SleepingStateCmd");
        public static readonly CustomMsgType WakeUpCmd                             = new ClientServerMsgType("WakeUpCmd");
        public static readonly CustomMsgType NormalStateCmd                        = new ClientServerMsgType("NormalStateCmd");
        public static readonly CustomMsgType TinkeringStateCmd                     = new ClientServerMsgType("TinkeringStateCmd");
        public static readonly CustomMsgType OpenWindowCmd                         = new ClientServerMsgType("OpenWindowCmd");
        public static readonly CustomMsgType OpenWindowRpc                         = new ClientServerMsgType("OpenWindowRpc");
        public static readonly CustomMsgType CloseWindowCmd                        = new ClientServerMsgType("CloseWindowCmd");
        public static readonly CustomMsgType CloseWindowRpc                        = new ClientServerMsgType("CloseWindowRpc");
        public static readonly CustomMsgType SendChatMessageCmd                    = new ClientServerMsgType("SendChatMessageCmd");
        public static readonly CustomMsgType SetTransformCmd                       = new ClientServerMsgType("SetTransformCmd");
        public static readonly CustomMsgType TutorialCompleteStepCmd               = new ClientServerMsgType("TutorialCompleteStepCmd");
        public static readonly CustomMsgType ActivateScottyCmd                     = new ClientServerMsgType("ActivateScottyCmd");
        public static readonly CustomMsgType SendLastScottyActivateDate            = new ClientServerMsgType("SendLastScottyActivateDate");
        public static readonly CustomMsgType InvAddOrThrow                         = new ClientServerMsgType("InvAddOrThrowCmd");
        public static readonly CustomMsgType InvRemoveItemCmd                      = new ClientServerMsgType("InvRemoveItemCmd");
        public static readonly CustomMsgType FetchQuestTakeItemCmd                 = new ClientServerMsgType("FetchQuestTakeItemCmd");
        public static readonly CustomMsgType RollbackReply                         = new ClientServerMsgType("RollbackReply");
        public static readonly CustomMsgType PickupRollback                        = new ClientServerMsgType("PickupRollback");
        public static readonly CustomMsgType OpenBuildingWindowRollback            = new ClientServerMsgType("OpenBuildingWindowRollback");
        public static readonly CustomMsgType CollisionEnterRpc                     = new ClientServerMsgType("CollisionEnterRpc");
        public static readonly CustomMsgType ForceCompleteQuest                    = new ClientServerMsgType("ForceCompleteQuest");
        public static readonly CustomMsgType ReturnToStartTile                     = new ClientServerMsgType("ReturnToStartTile");
        public static readonly CustomMsgType WendigoAppearingEffectRpc             = new ClientServerMsgType("WendigoAppearingEffectRpc");
        public static readonly CustomMsgType RequestTinkeringStateCmd              = new ClientServerMsgType("RequestTinkeringStateCmd");
        public static readonly CustomMsgType PerformAfterTinkeringCmd              = new ClientServerMsgType("PerformAfterTinkeringCmd");
        public static readonly CustomMsgType ItemPickupedNotifyCmd                 = new ClientServerMsgType("ItemPickupedNotifyCmd");
        public static readonly CustomMsgType ActorAddOrRemoveHitEffect             = new ClientServerMsgType("ActorAddOrRemoveHitEffect");
        public static readonly CustomMsgType ShowProjectileThrowingRpc             = new ClientServerMsgType("ShowProjectileThrowingRpc");
        public static readonly CustomMsgType VaultReleaseCmd                       = new ClientServerMsgType("VaultReleaseCmd");
        public static readonly CustomMsgType Q14CarTerminalRemovePassengerCmd      = new ClientServerMsgType("Q14CarTerminalRemovePassengerCmd");
        public static readonly CustomMsgType Q14CarTerminalAddPassengerCmd         = new ClientServerMsgType("Q14CarTerminalAddPassengerCmd");
        public static readonly CustomMsgType InBuildingStateCmd                    = new ClientServerMsgType("InBuildingStateCmd");
        public static readonly CustomMsgType ChangeBuildingStateEnterPositionCmd   = new ClientServerMsgType("ChangeBuildingStateEnterPositionCmd");
        public static readonly CustomMsgType Q17UpdatePeriscopeRotationCmd         = new ClientServerMsgType("Q17UpdatePeriscopeRotationCmd");
        public static readonly CustomMsgType PeriscopeStateCmd                     = new ClientServerMsgType("PeriscopeStateCmd");
        public static readonly CustomMsgType ObjectExplode                         = new ClientServerMsgType("ObjectExplode");
        public static readonly CustomMsgType ObjectCook                            = new ClientServerMsgType("ObjectCook");
        public static readonly CustomMsgType SentinelVisualEffectRpc               = new ClientServerMsgType("SentinelVisualEffectRpc");
        public static readonly CustomMsgType NotifyTutorialCmd                     = new ClientServerMsgType("NotifyTutorialCmd");
        public static readonly CustomMsgType CreatureSetDestinationPointCmd        = new ClientServerMsgType("CreatureSetDestinationPointCmd");
        public static readonly CustomMsgType LeverLoweredCmd                       = new ClientServerMsgType("LeverLoweredCmd");
        public static readonly CustomMsgType TurretStateCmd                        = new ClientServerMsgType("TurretStateCmd");
        public static readonly CustomMsgType TurretAttackCmd                       = new ClientServerMsgType("TurretAttackCmd");
        public static readonly CustomMsgType TurretSetSenderCmd                    = new ClientServerMsgType("TurretSetSenderCmd");
        /// <summary>
        /// This ClientMsgType sits among descriptors that set both flags, so it yields Client true
        /// and Server false. Swapping the subclass would change the flags but not the code.
        /// </summary>
        public static readonly CustomMsgType SendSaveGameMsg                       = new ClientMsgType("SendSaveGameMsg");
        /// <summary>
        /// A server-only descriptor placed between client-server ones; it keeps the next code in
        /// sequence just like its neighbours.
        /// </summary>
        public static readonly CustomMsgType SaveGameForAllRequestMsg              = new ServerMsgType("SaveGameForAllRequestMsg");
        public static readonly CustomMsgType SetTeleportPartActiveCmd              = new ClientServerMsgType("SetTeleportPartActiveCmd");
        public static readonly CustomMsgType LoadGameRequestMsg                    = new ServerMsgType("LoadGameRequestMsg");
        public static readonly CustomMsgType PlayerTeleporterFXCmd                 = new ClientServerMsgType("PlayerTeleporterFXCmd");
        public static readonly CustomMsgType PlayerTeleporterFXRpc                 = new ClientServerMsgType("PlayerTeleporterFXRpc");
        public static readonly CustomMsgType ExplosiveMutantEffectRpc              = new ClientServerMsgType("ExplosiveMutantEffectRpc");
        public static readonly CustomMsgType ChangePlayerEnviromentCmd             = new ClientServerMsgType("ChangePlayerEnviromentCmd");
        public static readonly CustomMsgType SoundPlaySelectivelyRpc               = new ClientServerMsgType("SoundPlaySelectivelyRpc");
        public static readonly CustomMsgType SoundPlaySelectivelyCmd               = new ClientServerMsgType("SoundPlaySelectivelyCmd");
        public static readonly CustomMsgType RemoteCommandCmd                      = new ClientServerMsgType("RemoteCommandCmd");
        public static readonly CustomMsgType SuitRpc                               = new ClientServerMsgType("SuitRpc");
        public static readonly CustomMsgType PeopleCountedRpc                      = new ClientServerMsgType("PeopleCountedRpc");

        /// <summary>
        /// The blank line above does not interrupt the sequence. With 204 declarations from
        /// ClientObjectCreateRequest through PeopleCountedRpc, TrackQuestCmd gets code 268.
        /// </summary>
        public static readonly CustomMsgType TrackQuestCmd                  = new ClientServerMsgType("TrackQuestCmd");
        public static readonly CustomMsgType CustomTextNotifyCmd                   = new ClientServerMsgType("CustomTextNotifyCmd");
        public static readonly CustomMsgType PickupItemRequestCmd                  = new ClientServerMsgType("PickupItemRequestCmd");
        public static readonly CustomMsgType PickupItemResponseCmd                 = new ClientServerMsgType("PickupItemResponseCmd");
        public static readonly CustomMsgType El_Kostil_Ending_two_Rpc_Garbage_RewёrkCmd = new ClientServerMsgType("El_Kostil_Ending_two_Rpc_Garbage_RewёrkCmd");
        /// <summary>
        /// Last static descriptor, with code 273. That makes 226 registered messages with codes 48
        /// to 273. A message added after this line gets 274 and leaves every existing code as it
        /// is, whereas one inserted higher up shifts every code below it.
        /// </summary>
        public static readonly CustomMsgType MapDeltaUpdateRpc                 = new ClientServerMsgType("MapDeltaUpdateRpc");
        #endregion

        /// <summary>
        /// Numeric code set once in the constructor. The same value serves as the registry key and
        /// as the result of the conversion to short.
        /// </summary>
        public readonly short Type;
        /// <summary>
        /// Text returned by ToString. Nothing requires it to be unique or to match the field name,
        /// and lookups never use it.
        /// </summary>
        public readonly string Description;
        /// <summary>
        /// Set from the constructor argument. ClientMsgType and ClientServerMsgType set it to true
        /// and ServerMsgType sets it to false.
        /// </summary>
        public readonly bool Client;
        /// <summary>
        /// Set from the constructor argument. ServerMsgType and ClientServerMsgType set it to true
        /// and ClientMsgType sets it to false. No shown line creates a descriptor with both flags
        /// false, although the public constructor would allow it.
        /// </summary>
        public readonly bool Server;
        /// <summary>
        /// Returns the registry's live value collection rather than a copy, so descriptors
        /// constructed later also appear in it. Dictionary enumeration order is not documented as
        /// sorted, so a caller that needs code order should sort by Type.
        /// </summary>
        public static IEnumerable<CustomMsgType> AllTypes {  get { return s_AllTypes.Values; }  }

        /// <summary>
        /// Public, so code outside this class can also create descriptors. Every call takes the
        /// next code, static fields included, so the first descriptor built after the static fields
        /// would get 274, the next 275, and so on.
        /// </summary>
        public CustomMsgType(string description, bool client, bool server)
        {
            // Incrementing before use keeps the counter equal to the most recently issued code
            // rather than the next free one, which is why its starting value 47 yields 48 here.
            s_LastUsedType++;
            // The code is read from the counter right after the increment, so two descriptors
            // built one after the other on the same thread get consecutive values.
            Type = s_LastUsedType;
            Description = description;
            // Uses indexer assignment rather than Add, so an entry already stored under the same
            // key would be replaced instead of throwing. The descriptor is registered before its
            // Client and Server fields are assigned a few lines below.
            s_AllTypes[s_LastUsedType] = this;
            Client = client;
            Server = server;
        }

        /// <summary>
        /// Turns a received code back into its descriptor through a dictionary lookup. The
        /// conversion is implicit, so any short used where a CustomMsgType is expected converts
        /// silently. Reading s_AllTypes makes the runtime run the static initializers first, so
        /// every static descriptor is already registered.
        /// </summary>
        public static implicit operator CustomMsgType(short msgType)
        {
            CustomMsgType ret = null;
            // For an unregistered code, such as 47 or 300 when only the static messages exist,
            // TryGetValue leaves ret null, so null is returned. Callers must check for null before
            // reading Type, Description or the flags.
            s_AllTypes.TryGetValue(msgType, out ret);
            return ret;
        }

        /// <summary>
        /// Converts a descriptor into the code sent on the wire; for example, Ping yields 48. The
        /// conversion is implicit, so a descriptor can be passed straight to an API that takes a
        /// short.
        /// </summary>
        public static implicit operator short(CustomMsgType msgType)
        {
            // Dereferences the argument, so a null descriptor throws NullReferenceException. A
            // null that came from the reverse conversion cannot be passed straight back through
            // here.
            return msgType.Type;
        }

        /// <summary>
        /// Returns the description; for example, Ping gives "Ping" and UpdateStationDataCmd gives
        /// "SetDestinationActiveCmd". It never returns the numeric code.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// The hash is derived from the numeric code alone, so any two descriptors with the same
        /// code hash alike. Equals is inherited and is not overridden here, so equality stays
        /// reference equality.
        /// </summary>
        public override int GetHashCode()
        {
            return (Type.GetHashCode());
        }

        /// <summary>
        /// Server-only flag combination. The class is private, so outside code only sees the base
        /// type and must read the Client and Server fields to tell the kinds apart.
        /// </summary>
        private class ServerMsgType : CustomMsgType
        {
            /// <summary>
            /// Passes client false and server true. All numbering and registration happens in the
            /// base constructor.
            /// </summary>
            public ServerMsgType(string description) : base(description, false, true) { }
        }

        /// <summary>
        /// Client-only flag combination, used for example by Ping, UpdSelectedChars and
        /// SendSaveGameMsg.
        /// </summary>
        private class ClientMsgType : CustomMsgType
        {
            /// <summary>
            /// Passes client true and server false. The base constructor assigns the code and
            /// registers the instance.
            /// </summary>
            public ClientMsgType(string description) : base(description, true, false) { }
        }

        /// <summary>
        /// Sets both flags; most world-update messages from UIDReserve onward use this kind.
        /// </summary>
        private class ClientServerMsgType : CustomMsgType
        {
            /// <summary>
            /// Passes true for both client and server. Like the other two subclasses, it adds no
            /// state and overrides nothing.
            /// </summary>
            public ClientServerMsgType(string description) : base(description, true, true) { }
        }
    }
}
