/*
 * Links a player to at most one tamed creature and, optionally, a follower object, and keeps that
 * link in replicated PlayerCreaturesData. Clients call the Cmd methods, which send TameCmd and
 * other commands; the authority handles them in the Auth methods, which change Data and call
 * SetDirty. On the authority, OnUpdate runs once per UPDATE_INTERVAL and moves the creature and
 * follower back near the player, loading them first through an object transaction if they are not
 * present locally. The rest of the class shows the creature's name above it for a few seconds and
 * turns satiety changes into player thoughts or untaming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using NewNetMsg;

public class PlayerCreaturesData : NetData
{
    public bool FriendlyFire;

    public UID CreatureUID;
    public UID OwnerUID;
    public UID FollowerUID;

    public string CreatureID;
    public string Name;

    public override NetDataType DataType
    {
        get { return NetDataType.PlayerCreatures; }
    }

    public bool IsValid
    {
        get { return CreatureUID.IsValid; }
    }

    /// <summary>
    /// Reads fields in the same order Serialize writes them: CreatureUID, CreatureID, OwnerUID,
    /// Name, FriendlyFire. The two methods must change together. FollowerUID is not part of this
    /// stream.
    /// </summary>
    public override void Deserialize(Transport.NetworkReader reader, FormatVersion formatVersion)
    {
        CreatureUID = (UID)reader.ReadPackedUInt32();
        CreatureID = reader.ReadString();
        OwnerUID = (UID) reader.ReadPackedUInt32();
        Name = reader.ReadString();
        FriendlyFire = reader.ReadBoolean();
    }

    public override void Serialize(Transport.NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)CreatureUID);
        writer.Write(CreatureID);
        writer.WritePackedUInt32((uint)OwnerUID);
        writer.Write(Name);
        writer.Write(FriendlyFire);
    }
}

/// <summary>
/// Caches the Player, Creature and follower components on demand. Only the authority instance
/// changes Data, and each change is followed by SetDirty.
/// </summary>
public class PlayerCreatures : NetBehaviour<PlayerCreaturesData>
{
    private Player m_Player;
    private Creature m_Creature;
    private CreatureDirectFollower m_CreatureFollower;
    private const string PET_STARVATION_EFFECT = "Starvation";

    private const float TEXT_MESH_Y_OFFSET = 2;
    private const float CREATURE_NAME_SHOW_TIME = 3.0f;

    private const float MIND_TIME_THRESHOLD = 2.0f;
    /// <summary>
    /// Time.time of the last thought raised by SatietyThoughts, used for its MIND_TIME_THRESHOLD
    /// cooldown.
    /// </summary>
    private float m_MindLastTime;

    #region Inspector

    [SerializeField] private GameObject m_TextMeshPrefab;

    #endregion

    private TextMesh m_CreatureNameTextMesh;

    public Player Player
    {
        get
        {
            return this.m_Player
                   ?? (this.m_Player = this.GetComponent<Player>());
        }
    }

    public string Name
    {
        get { return Data.Name; }
    }

    /// <summary>
    /// Once a creature has been found it stays cached in m_Creature. If the lookup returns null,
    /// nothing is cached and the next read tries again, so a creature that loads later is picked
    /// up.
    /// </summary>
    public Creature Creature
    {
        get
        {
            return this.m_Creature != null
                ? this.m_Creature
                : (this.m_Creature = this.Locator.ObjectCreator.Get<Creature>(Data.CreatureUID));
        }
    }

    /// <summary>
    /// Looks up the follower only while Data.FollowerUID is valid. AuthRemoveCreature clears this
    /// cache together with the UID.
    /// </summary>
    public CreatureDirectFollower CreatureFollower
    {
        get
        {
            if (this.m_CreatureFollower == null
                && Data.FollowerUID.IsValid)
            {
                this.m_CreatureFollower = this.Locator.ObjectCreator.Get<CreatureDirectFollower>(Data.FollowerUID);
            }

            return this.m_CreatureFollower;
        }
    }

    public bool FriendlyFire
    {
        get
        {
            return Data.FriendlyFire;
        }
    }

    public bool HasValidCreature
    {
        get
        {
            return Data.CreatureUID.IsValid;
        }
    }

    /// <summary>
    /// Registers the handlers that carry the Cmd* requests, so every command sent by this component
    /// lands in one of the three handlers below.
    /// </summary>
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        this.Identity.RegisterCommandHandler<TameCmd>(this.TameCommandHandler);
        this.Identity.RegisterCommandHandler<SetDataSatietyCmd>(this.AuthUpdateSatiety);
        this.Identity.RegisterCommandHandler<SetCreatureFriendlyFireCmd>(this.FriendlyFireToggleChanged);
    }

    private void FriendlyFireToggleChanged( SetCreatureFriendlyFireCmd cmd )
    {
        Data.FriendlyFire = cmd.FriendlyFire;
        SetDirty();
    }

    private const float TELEPORT_DISTANCE_OUT = 40;
    /// <summary>
    /// True when the creature is more than TELEPORT_DISTANCE_OUT (40 units) from the player.
    /// AuthTeleportCreatureCloser uses the same threshold.
    /// </summary>
    public bool CreatureTooFar
    {
        get
        {
            return (this.Player.Position - this.Creature.Position).magnitude > TELEPORT_DISTANCE_OUT;
        }
    }

    private const float UPDATE_INTERVAL = 1f;
    private float m_NextUpdateTime;
    /// <summary>
    /// Runs only on the authority and at most once per UPDATE_INTERVAL. For example, a call at
    /// Time.time 10.3 sets the next run to 11.3, so calls in between return early.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        if (!this.HasAuthority)
        {
            return;
        }

        if (Time.time < m_NextUpdateTime)
        {
            return;
        }

        m_NextUpdateTime = Time.time + UPDATE_INTERVAL;

        this.AuthTeleportCreatureCloser();
    }

    /// <summary>
    /// A Tame whose creature UID cannot be resolved is logged and dropped. Untame and Rename act on
    /// the current creature, so they ignore cmd.CreatureUID.
    /// </summary>
    private void TameCommandHandler(TameCmd cmd)
    {
        switch (cmd.Action)
        {
            case TameAction.Tame:
                Creature creature = this.Locator.ObjectCreator.Get<Creature>(cmd.CreatureUID);
                if (creature == null)
                {
                    Debug.LogErrorFormat("Unable to find creature with {0} UID", cmd.CreatureUID);
                    break;
                }

                this.AuthTame(creature);
                break;
            case TameAction.Untame:
                this.AuthUntameCurrentCreature();
                break;
            case TameAction.Rename:
                this.AuthRenameCurrnetCreature(cmd.CreatureName);
                break;
        }
    }

    /// <summary>
    /// Rejects an invalid UID before sending, so the authority never receives a Tame for an invalid
    /// UID from this method.
    /// </summary>
    public void CmdTame(UID creatureUID)
    {
        if (!creatureUID.IsValid)
        {
            Debug.LogError("Invalid creature UID");
            return;
        }

        this.SendCommand(new TameCmd { CreatureUID = creatureUID, Action = TameAction.Tame });
    }

    /// <summary>
    /// Reused buffer of UIDs that must be loaded before teleporting. It is cleared at the start of
    /// each AuthTeleportCreatureCloser call.
    /// </summary>
    private List<UID> m_TransactionInitUIDs;
    /// <summary>
    /// Set while a load transaction started by AuthTeleportCreatureCloser is open, so a second
    /// transaction is not started until the first one ends or fails.
    /// </summary>
    private bool HasActiveTransactionToCreature;

    /// <summary>
    /// A player holds one creature, so any current one is untamed and its name text is removed
    /// before the new one is claimed. The ownership change runs in the callback given to
    /// TryTransactionWithSimple; null is passed as the second delegate.
    /// </summary>
    private void AuthTame(Creature creature)
    {
        if (!this.HasAuthority)
        {
            Debug.LogError("Trying to domesticate creture on player without authority");
            return;
        }

        if (creature == null)
        {
            throw new ArgumentNullException("no creature to tame");
        }

        if (this.Creature != null)
        {
            this.AuthUntameCurrentCreature();
            RemoveCretureText();
        }

        MainAnalytic.Domesticate(Player, creature.Id);

        this.TryTransactionWithSimple(
            creature,
            () =>
            {
                // Cleared before the owner check, so a creature found to be already owned is also
                // marked as not domesticable.
                creature.CanBeDomesticated = false;
                //trigger creature was taken event
                Player.NewTutorial.CmdNotifyEvent(new TutorialEvent(TutorialEventType.TameAnimal, creature.Id));
                Player oldOwner = creature.Owner;
                if (oldOwner != null)
                {
                    Debug.Log(string.Format("Creature (uid:{0}; id:{1}) already domesticated by {2}", Data.CreatureUID, Data.CreatureID, oldOwner.id));
                    return;
                }

                // Asks the player's window system to open the rename dialog for this creature.
                // Confirming a new name would come back through CmdRenameCurrent.
                Player.Windows.SendCommand<OpenWindowCmd>(new OpenWindowCmd
                {
                    WindowType = WindowType.RenameCreature,
                    WindowOwner = creature.UID
                });
                // m_Creature is set directly, so the Creature property returns this instance
                // before Data.CreatureUID is updated by ChangeData.
                this.m_Creature = creature;
                this.Creature.CmdSetOwner(this.UID);
                this.Player.CmdAddEffect("DomesticateCreature");

                this.ChangeData(creature);
                StringExtention.ToChat(DomesticateChatMessage(creature.Id));
            },
            null);
    }

    /// <summary>
    /// Overwrites all replicated creature fields for the new pet and resets FriendlyFire to off.
    /// The default name uses "Wolf" for any id containing "Wolf" and "Deer" otherwise. For example,
    /// "WolfSnow" gives "&lt;character&gt;'s Wolf" and "Deer2" gives "&lt;character&gt;'s Deer".
    /// </summary>
    private void ChangeData(Creature creature)
    {
        Data.CreatureUID = creature.UID;
        Data.FriendlyFire = false;
        Data.CreatureID = creature.id;
        Data.Name = Player.Character.ToString() + "'s " + (creature.id.Contains("Wolf") ? "Wolf" : "Deer");
        Data.OwnerUID = Player.UID;

        this.SetDirty();
    }

    /// <summary>
    /// Builds "&lt;first local player&gt;'s Deer/Wolf/Creature" by checking the id for "Deer"
    /// first, then "Wolf".
    /// </summary>
    private string DefaultCreatureName(IObjectModel creature)
    {
        string name = LocalClient.MyInfo.Players.FirstOrDefault() + "'s ";
        if (creature.id.Contains("Deer"))
        {
            name += "Deer";
        }
        else if (creature.id.Contains("Wolf"))
        {
            name += "Wolf";
        }
        else
        {
            name += "Creature";
        }

        return name;
    }

    /// <summary>
    /// Maps a creature id to a localized "tamed" line that embeds Data.Name after
    /// PlayersCreatureReplacer. Any other id is logged and gives an empty string. It reads
    /// Data.Name, so it must run after ChangeData has set the new name.
    /// </summary>
    private string DomesticateChatMessage(string id)
    {
        switch (id)
        {
            case "Deer":
            case "Deer2":
                return "Interface:Chat:PlayerTamedDeer".T(Data.Name.PlayersCreatureReplacer(this.Player));
            case "Wolf":
            case "Wolf2":
            case "WolfSnow":
            case "WolfWhite":
            case "WolfRedPaw":
                return "Interface:Chat:PlayerTamedWolf".T(Data.Name.PlayersCreatureReplacer(this.Player));
            default:
                Debug.LogErrorFormat("Trying to domesticate not Wolf or Deer (id:{0})", id);
                return string.Empty;
        }
    }
    #region Untame creture
    public void CmdUntameCurrent()
    {
        this.SendCommand(new TameCmd { Action = TameAction.Untame });
    }

    /// <summary>
    /// The DomesticateCreature effect is finished before the creature check, so it is removed even
    /// when no creature is tamed. Data is cleared only when the Creature object can be resolved
    /// locally.
    /// </summary>
    private void AuthUntameCurrentCreature()
    {
        if (!this.HasAuthority)
        {
            Debug.LogError("Trying to undomesticate creature on player without ahuthority");
            return;
        }

        var untamemeEffect = this.Player.Effects.FirstOrDefault(e => e.Id == "DomesticateCreature");
        untamemeEffect?.Finish(true);

        if (!this.HasValidCreature)
        {
            Debug.LogWarning("Unable to untame, no any creatures tamed");
            return;
        }

        if (this.Creature != null)
        {
            this.AuthRemoveCreature();
            this.m_Creature = null;
            RemoveCretureText();
        }
    }

    /// <summary>
    /// Order matters here. The creature is released through CmdSetOwner while it is still
    /// resolvable. RemoveSleighData receives the follower UID before that UID is cleared. Only then
    /// are the remaining Data fields reset, and a single SetDirty replicates the change.
    /// </summary>
    private void AuthRemoveCreature()
    {
        if (!this.HasAuthority)
        {
            return;
        }

        this.Creature.CmdSetOwner(UID.Invalid);
        this.Player.Buildings.RemoveSleighData(Data.FollowerUID);
        Data.FollowerUID = UID.Invalid;
        this.m_CreatureFollower = null;
        Data.OwnerUID = UID.Invalid;
        Data.CreatureUID = UID.Invalid;
        Data.Name = string.Empty;
        Data.CreatureID = string.Empty;

        this.SetDirty("Delete creature");

    }

    /// <summary>
    /// Same mapping as DomesticateChatMessage but for the "untamed" lines. Only Deer, Deer2, Wolf
    /// and Wolf2 are recognized.
    /// </summary>
    private string UndomesticateChatMessage(string id)
    {
        switch (id)
        {
            case "Deer":
            case "Deer2":
                return "Interface:Chat:PlayerUntamedDeer".T(Data.Name.PlayersCreatureReplacer(this.Player));
            case "Wolf":
            case "Wolf2":
                return "Interface:Chat:PlayerUntamedWolf".T(Data.Name.PlayersCreatureReplacer(this.Player));
            default:
                Debug.LogError(string.Format("Trying to undomesticate not Wolf or Deer (id:{0})", id));
                return string.Empty;
        }

    }
    #endregion Untame creture

    #region Rename creature


    public void CmdRenameCurrent(string name)
    {
        this.SendCommand(new TameCmd
        {
            Action = TameAction.Rename,
            CreatureName = name
        });
    }

    /// <summary>
    /// The name is stored as given, with no length or content check here.
    /// </summary>
    private void AuthRenameCurrnetCreature(string name)
    {
        if (!this.HasAuthority)
        {
            Debug.LogError("Trying to rename creature on player without ahuthority");
            return;
        }

        if (!this.HasValidCreature)
        {
            Debug.LogWarning("Unable to rename, no any creatures tamed");
            return;
        }

        Data.Name = name;

        this.SetDirty();
    }

    /// <summary>
    /// Returns the id itself when it is not recognized. Any exception from the localization call is
    /// logged, and the message built so far is returned.
    /// </summary>
    private string RenameCreatureChatMessage(string id)
    {
        string message = id;
        try
        {
            switch (id)
            {
                case "Deer":
                case "Deer2":
                    message = "Interface:Chat:PlayerRenameDeer".T(Data.Name.PlayersCreatureReplacer(this.Player));
                    break;
                case "Wolf":
                case "Wolf2":
                    message = "Interface:Chat:PlayerRenameWolf".T(Data.Name.PlayersCreatureReplacer(this.Player));
                    break;
                default:
                    Debug.LogError(string.Format("Trying to rename not Wolf or Deer (id:{0};)", id));
                    break;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        return message;
    }
    #endregion Rename creature


    #region Follower

    /// <summary>
    /// Requires a tamed creature and a valid follower UID, and throws otherwise. It stores the
    /// follower and replicates it, sends SetFollowerToCreatureCmd addressed to the creature, and
    /// then tells the follower to target the creature.
    /// </summary>
    public void AuthSetFollowerForCurrentCreature(UID followerUid)
    {
        if (!this.HasAuthority)
        {
            Debug.LogError("Trying to set follower creature on player without ahuthority");
            return;
        }

        if (!Data.CreatureUID.IsValid)
        {
            throw new Exception("Invalid creature data");
        }

        if (!followerUid.IsValid)
        {
            throw new Exception("Invalid follower uid");
        }

        Data.FollowerUID = followerUid;
        this.SetDirty();

        this.SendCommand(new SetFollowerToCreatureCmd { FolloweUID = Data.FollowerUID, Receiver = (uint)Data.CreatureUID });
        this.AuthSetFollowTarget(followerUid);
    }


    #endregion


    private void RemoveCretureText()
    {
        this.SetActiveCreatureNameTextMesh(false);
        this.DestroyNameTextMesh();
    }

    /// <summary>
    /// An invalid uid always gives false, even when Data.CreatureUID is also invalid. Otherwise the
    /// raw uint values are compared.
    /// </summary>
    public bool OwnsCreature(UID uid)
    {
        return uid.IsValid && (uint)this.Data.CreatureUID == (uint)uid;
    }

    /// <summary>
    /// Silently does nothing when no creature is tamed. The follower must have a
    /// CreatureDirectFollower component; otherwise an error is logged.
    /// </summary>
    private void AuthSetFollowTarget(UID followerUid)
    {
        if (!this.HasAuthority)
        {
            Debug.LogError("Trying to set follower creature on player without ahuthority");
            return;
        }

        if (!this.HasValidCreature)
        {
            return;
        }

        CreatureDirectFollower followerCreature = this.Locator.ObjectCreator.Get<CreatureDirectFollower>(followerUid);
        if (followerCreature == null)
        {
            Debug.LogError("Follower doesn't have follower component: " + followerUid);
            return;
        }

        followerCreature.SendCommand(new SetFollowerTargetCmd
        {
            TargetUID = (this.Data.CreatureUID)
        });
    }

    /// <summary>
    /// Safe to call repeatedly: after the first call the field is null and later calls return at
    /// once.
    /// </summary>
    public void DestroyNameTextMesh()
    {
        if (this.m_CreatureNameTextMesh == null)
        {
            return;
        }

        UnityEngine.Object.Destroy(this.m_CreatureNameTextMesh.gameObject);
        this.m_CreatureNameTextMesh = null;
    }

    /// <summary>
    /// Finishes the starvation effect on the pet while the player is in a bunker. LeaveBunker adds
    /// the effect back. Both do nothing if the creature is not resolvable.
    /// </summary>
    public void EnterBunker()
    {
        if (this.Creature == null)
        {
            return;
        }

        Creature.CmdFinishEffect(PET_STARVATION_EFFECT);
    }

    public void LeaveBunker()
    {
        if (this.Creature == null)
        {
            return;
        }

        Creature.CmdAddEffect(PET_STARVATION_EFFECT);
    }

    /// <summary>
    /// The label is parented to the creature, so it follows the creature, TEXT_MESH_Y_OFFSET (2)
    /// units above its origin. It starts hidden until ShowingCreatureName turns it on.
    /// </summary>
    private void CreateNameTextMesh(IObjectModel creature)
    {
        this.m_CreatureNameTextMesh = GameObject.Instantiate(this.m_TextMeshPrefab).GetComponent<TextMesh>();
        this.m_CreatureNameTextMesh.transform.SetParent(creature.transform);

        this.m_CreatureNameTextMesh.transform.localPosition = Vector3.up * TEXT_MESH_Y_OFFSET;
        
        this.m_CreatureNameTextMesh.gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates the label lazily and always refreshes its text. If the label is already visible, the
    /// coroutine is not restarted, so repeated calls during the CREATURE_NAME_SHOW_TIME (3 s)
    /// window only update the text and do not extend it.
    /// </summary>
    public void ShowName()
    {
        if (this.Creature == null)
        {
            return;
        }

        if (this.m_CreatureNameTextMesh == null)
        {
            this.CreateNameTextMesh(this.Creature);
        }

        this.m_CreatureNameTextMesh.text = Data.Name;

        if (this.m_CreatureNameTextMesh.gameObject.activeInHierarchy)
        {
            return;
        }

        // The coroutine runs on the Player component.
        this.Player.StartCoroutine(this.ShowingCreatureName());
    }

    private IEnumerator ShowingCreatureName()
    {
        this.SetActiveCreatureNameTextMesh(true);

        yield return new WaitForSeconds(CREATURE_NAME_SHOW_TIME);

        this.SetActiveCreatureNameTextMesh(false);
    }

    private void SetActiveCreatureNameTextMesh(bool value)
    {
        if (this.m_CreatureNameTextMesh != null)
        {
            this.m_CreatureNameTextMesh.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Thoughts are raised first, then a satiety of 0 or less from the command untames the
    /// creature.
    /// </summary>
    private void AuthUpdateSatiety(SetDataSatietyCmd cmd)
    {
        if (!this.HasAuthority)
        {
            return;
        }
        if (!this.HasValidCreature)
        {
            return;
        }

        this.SatietyThoughts();

        if (cmd.Satiety <= 0)
        {
            this.AuthUntameCurrentCreature();
        }
    }

    /// <summary>
    /// Each window is narrow, 0.2 wide, so a thought fires roughly as satiety passes 30, 10 or 0.
    /// The windows do not overlap, so at most one thought fires per call, and the 2-second cooldown
    /// blocks repeats. Unity's integer Random.Range excludes its upper bound, so the suffixes are
    /// HalfSatiety1–4, LowSatiety1–3 for wolves and 2–3 otherwise, and ZeroSatiety1–6 for deer and
    /// 4–6 otherwise.
    /// </summary>
    private void SatietyThoughts()
    {
        if (!this.HasValidCreature)
        {
            return;
        }

        if (this.m_MindLastTime + MIND_TIME_THRESHOLD > Time.time)
        {
            return;
        }

        if (this.Creature.Satiety.value < 30
            && this.Creature.Satiety.value > 29.8)
        {
            this.m_MindLastTime = Time.time;

            int random = UnityEngine.Random.Range(1, 5);
            this.Player.MindSystem.Think("HalfSatiety" + random);
        }

        if (this.Creature.Satiety.value < 10
            && this.Creature.Satiety.value > 9.8)
        {
            this.m_MindLastTime = Time.time;

            var random = Data.CreatureID.Contains("Wolf") ? UnityEngine.Random.Range(1, 4) : UnityEngine.Random.Range(2, 4);
            this.Player.MindSystem.Think("LowSatiety" + random);
        }

        if (this.Creature.Satiety.value <= 0)
        {
            this.m_MindLastTime = Time.time;

            var random = Data.CreatureID.Contains("Deer") ? UnityEngine.Random.Range(1, 7) : UnityEngine.Random.Range(4, 7);
            this.Player.MindSystem.Think("ZeroSatiety" + random);
        }
    }

    /// <summary>
    /// Pets farther than 40 units from the player are moved to the spawn point nearest the player.
    /// The follower is moved to the creature's new or current position.
    /// </summary>
    private void AuthTeleportCreatureCloser()
    {
        if (!this.HasAuthority
            || !this.HasValidCreature)
        {
            return;
        }

        if (this.m_TransactionInitUIDs == null)
        {
            this.m_TransactionInitUIDs = new List<UID>();
        }
        // The buffer is cleared at the start of every call, so only UIDs added in this call are
        // used.
        this.m_TransactionInitUIDs.Clear();

        Vector3 newPosition = Locator.World.ClosestBehindTheScenesSpawn(this.Player.Position);

        bool creatureLoadedCaptured = true;
        bool followerLoadedCaptured = true;

        // A creature or follower that cannot be resolved locally is added to the load list. It is
        // moved inside the transaction callback whatever its distance.
        if (this.Creature == null)
        {
            creatureLoadedCaptured = false;
            m_TransactionInitUIDs.Add(Data.CreatureUID);
        }

        if (Data.FollowerUID.IsValid && this.CreatureFollower == null)
        {
            followerLoadedCaptured = false;
            m_TransactionInitUIDs.Add(Data.FollowerUID);
        }

        if (m_TransactionInitUIDs.Count > 0
            && !this.HasActiveTransactionToCreature)
        {
            this.HasActiveTransactionToCreature = true;

            // ToList passes a copy, so later reuse and clearing of m_TransactionInitUIDs does not
            // change the UIDs this transaction loads.
            this.Locator.ObjectCreator.TryTransactionWithInit(
                m_TransactionInitUIDs.ToList(),
                (identities, key) =>
                {
                    // A null identities list is handled by closing the transaction and clearing
                    // the busy flag, with nothing moved.
                    if (identities == null)
                    {
                        this.Locator.ObjectCreator.FinishTransaction(key);
                        this.HasActiveTransactionToCreature = false;
                        return;
                    }

                    if (!creatureLoadedCaptured)
                    {
                        this.Creature.GetComponent<NetTransformBehaviour>().AuthForceUpdateTransform(newPosition, Quaternion.identity);
                    }

                    if (!followerLoadedCaptured)
                    {
                        this.CreatureFollower.GetComponent<NetTransformBehaviour>()
                            .AuthForceUpdateTransform(this.Creature.Position, Quaternion.identity);
                    }

                    // The transaction is kept open for one UPDATE_INTERVAL after the move before
                    // it is finished.
                    this.StartCoroutine(this.CompleteUpdateTransaction(key));
                },
                () => this.HasActiveTransactionToCreature = false);
        }

        // Creatures that are already present are moved by a SetTransformCmd addressed to their
        // UID, instead of a forced transform update.
        if (creatureLoadedCaptured)
        {
            bool creatureUpdated = false;
            if ((this.Player.Position - this.Creature.Position).magnitude > TELEPORT_DISTANCE_OUT)
            {
                this.SendCommand(new SetTransformCmd
                {
                    Position = newPosition,
                    Rotation = Quaternion.identity,
                    Receiver = (uint)Data.CreatureUID
                });
                creatureUpdated = true;
            }

            if (followerLoadedCaptured && Data.FollowerUID.IsValid)
            {
                if ((this.Player.Position - this.CreatureFollower.Position).magnitude > TELEPORT_DISTANCE_OUT)
                {
                    this.SendCommand(new SetTransformCmd
                    {
                        Position = ((creatureUpdated ? newPosition : this.Creature.Position)),
                        Rotation = Quaternion.identity,
                        Receiver = (uint)Data.FollowerUID
                    });
                }
            }
        }
    }

    /// <summary>
    /// Closes the transaction opened in AuthTeleportCreatureCloser and allows the next one to
    /// start.
    /// </summary>
    private IEnumerator CompleteUpdateTransaction(ushort key)
    {
        yield return new WaitForSeconds(UPDATE_INTERVAL);

        this.Locator.ObjectCreator.FinishTransaction(key);
        this.HasActiveTransactionToCreature = false;
    }
}
