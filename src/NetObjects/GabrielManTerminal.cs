/*
 * Drives a hologram character through a fixed chain of networked states: it waits for a player,
 * speaks a first-meet monologue, hands out a key item and opens a safe door, speaks again once the
 * key is held, then switches itself off. Transitions go through AuthSetState. Each timed state
 * stamps the shared Data.Timer with StartTimeout when entered and polls AuthCheckTimeout in
 * OnUpdate. The visual methods only set animator triggers or hide the hologram, so the look
 * follows from the current state alone. Spoken lines go through CmdSay, which plays Phrase arrays
 * in order as popups and as subtitles for players inside a box zone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetObjects {
  [Serializable]
  public struct Phrase {
    public string Text;
    public float LifeTime;

    /// <summary>
    /// When only the text is given, lifeTime defaults to 1.5 seconds.
    /// </summary>
    public Phrase(string text, float lifeTime = 1.5f) {
      Text = text;
      LifeTime = lifeTime;
    }
  }

  public class GabrielManTerminalData : NewTerminalData {
    /// <summary>
    /// Holds the value StartTimeout returned for the current timed state. It starts at -1, and
    /// GiveKey treats any negative value as no running timeout.
    /// </summary>
    public float Timer = -1f;

    public override NetDataType DataType { get { return NetDataType.GabrielManTerminalData; } }

    public override void Serialize(Transport.NetworkWriter writer) {
      base.Serialize(writer);

      // Timer is written after the base fields and Deserialize reads it back in the same place, so
      // the two methods must change together.
      writer.Write(Timer);
    }

    public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) {
      base.Deserialize(reader, formatVersion);

      Timer = reader.ReadSingle();
    }
  }

  [RequireComponent(typeof(Sound))]
  public class GabrielManTerminal : NewTerminal<GabrielManTerminalData> {
    /// <summary>
    /// These constants are also animator trigger names, and Speaking and GiveKey reuse them as
    /// state ids, so renaming one changes both.
    /// </summary>
    private const string ANIM_WAITING_IDLE = "Waiting";
    private const string ANIM_SPEAKING_IDLE = "Speaking";
    private const string ANIM_GIVE_KEY = "GiveKey";

    [Space]
    [SerializeField] private BoxCollider m_GabrielSubtitlesZone;
    [SerializeField] private string m_GabrielNameLocalizationKey;
    [SerializeField] private Phrase[] m_GabrielPhrasesFirstMeet;
    [SerializeField] private Phrase[] m_GabrielPhrasesGiveKey;
    [SerializeField] private Phrase[] m_GabrielPhrasesAfterPickingCard;
    [SerializeField] private NewDoor m_SafeDoor;
    [SerializeField] private string m_DeactivationSoundId;
    [SerializeField] private Light m_HologramProjectorLight;
    [SerializeField] private GameObject m_HologramMesh;

    [SerializeField] private string m_KeyPrefabId;
    [SerializeField] private Transform m_KeySpawnPoint;

    [Space]
    [SerializeField] private string m_GiveKeyQuestEventId;

    [Space]
    [SerializeField] private float m_KeyGivingAnimationDuration = 2.0f;

    /// <summary>
    /// Handle of the running CmdSayRoutine, so that a new CmdSay can stop the previous monologue.
    /// </summary>
    private Coroutine m_SpeakingRoutine;
    private Animator m_Animator;

    /// <summary>
    /// Looks up the Animator on first use and caches it.
    /// </summary>
    private Animator Animator { get { return m_Animator ?? (m_Animator = GetComponent<Animator>()); } }

    /// <summary>
    /// Builds a fresh set of state objects keyed by their Id. The string lookups in the properties
    /// below must match these Id values.
    /// </summary>
    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator {
      get {
        var waitingForPlayerState = new WaitingForPlayer(this);
        var speakingState = new Speaking(this);
        var giveKeyState = new GiveKey(this);
        var afterPickingCardState = new AfterPickingCard(this);
        var inactiveState = new Inactive(this);

        return new Dictionary<string, INewTerminalState> {
          { waitingForPlayerState.Id, waitingForPlayerState },
          { speakingState.Id, speakingState },
          { giveKeyState.Id, giveKeyState },
          { afterPickingCardState.Id, afterPickingCardState },
          { inactiveState.Id, inactiveState },
        };
      }
    }

    private INewTerminalState WaitingForPlayerState { get { return GetStateById("WaitingForPlayer"); } }
    private INewTerminalState SpeakingState { get { return GetStateById(ANIM_SPEAKING_IDLE); } }
    private INewTerminalState GiveKeyState { get { return GetStateById(ANIM_GIVE_KEY); } }
    private INewTerminalState AfterPickingCardState { get { return GetStateById("AfterPickingCard"); } }
    private INewTerminalState InactiveState { get { return GetStateById("Inactive"); } }

    /// <summary>
    /// A collider tagged Player entering starts the monologue, but only from WaitingForPlayer, so
    /// later entries do nothing.
    /// </summary>
    public void OnTriggerEnter(Collider other) {
      if (other.tag == "Player") {
        if (State.IsEqual(WaitingForPlayerState)) {
          AuthSetState(SpeakingState);
        }
      }
    }

    #region modes

    public class WaitingForPlayer : NewTerminalState<GabrielManTerminal> {
      public WaitingForPlayer(GabrielManTerminal terminal) : base(terminal) { }
      public override string Id { get { return "WaitingForPlayer"; } }

      public override void VisualEnterState() {
        base.VisualEnterState();

        // Sets the same trigger as UpdateVisualState, so the animation is set whether the state is
        // entered or refreshed.
        Terminal.Animator.SetTrigger(ANIM_WAITING_IDLE);
      }

      public override void UpdateVisualState() {
        base.UpdateVisualState();

        Terminal.Animator.SetTrigger(ANIM_WAITING_IDLE);
      }
    }

    public class Speaking : NewTerminalState<GabrielManTerminal> {
      public override string Id { get { return ANIM_SPEAKING_IDLE; } }

      public Speaking(GabrielManTerminal terminal) : base(terminal) { }

      private float m_MonologueDuration = -1f;
      /// <summary>
      /// Total of the first-meet LifeTime values, cached after the first positive result. For
      /// example, phrases of 2, 3 and 1.5 seconds give 6.5. An empty array or all-zero lifetimes
      /// give 0, which is not cached and is recomputed on each call.
      /// </summary>
      private float MonologueDuration {
        get {
          return m_MonologueDuration > 0 ? m_MonologueDuration : (m_MonologueDuration = Terminal.m_GabrielPhrasesFirstMeet.Length == 0 ? 0f : Terminal.m_GabrielPhrasesFirstMeet.Aggregate(0f, (sum, pie) => sum + pie.LifeTime));
        }
      }

      public override void AuthEnterState() {
        base.AuthEnterState();

        // Starts the lines and stamps the timer together, so the timeout is measured from the
        // start of speech.
        Terminal.CmdSay(Terminal.m_GabrielPhrasesFirstMeet);
        Data.Timer = Terminal.StartTimeout();
      }

      public override void VisualEnterState() {
        base.VisualEnterState();

        Terminal.Animator.SetTrigger(ANIM_SPEAKING_IDLE);
      }

      public override void OnUpdate() {
        base.OnUpdate();

        if (HasAuthority) {
          // Moves to GiveKey once the summed monologue time has passed since the timer was
          // stamped.
          if (Terminal.AuthCheckTimeout(ref Data.Timer, MonologueDuration)) {
            Terminal.AuthSetState(Terminal.GiveKeyState);
          }
        }
      }

      public override void UpdateVisualState() {
        base.UpdateVisualState();

        Terminal.Animator.SetTrigger(ANIM_SPEAKING_IDLE);
      }
    }

    public class GiveKey : NewTerminalState<GabrielManTerminal> {
      public override string Id { get { return ANIM_GIVE_KEY; } }

      public GiveKey(GabrielManTerminal terminal) : base(terminal) { }

      public override void AuthEnterState() {
        base.AuthEnterState();

        Terminal.CmdSay(Terminal.m_GabrielPhrasesGiveKey);
        // Here the timer measures m_KeyGivingAnimationDuration rather than the length of the
        // speech.
        Data.Timer = Terminal.StartTimeout();
      }

      public override void VisualEnterState() {
        base.VisualEnterState();

        Terminal.Animator.SetTrigger(ANIM_GIVE_KEY);
      }

      public override void OnUpdate() {
        base.OnUpdate();

        if (HasAuthority) {
          // On timeout it spawns the key item at the spawn point tagged with this terminal's UID
          // and raises the configured quest event. It then sends the unlock command to the safe
          // door before the open command.
          if (Terminal.AuthCheckTimeout(ref Data.Timer, Terminal.m_KeyGivingAnimationDuration)) {
            ItemModel<ItemModelData>.Throw(
                Locator.ObjectCreator, 
                new Item(Terminal.m_KeyPrefabId),
                Terminal.m_KeySpawnPoint.position, 
                Terminal.m_KeySpawnPoint.rotation, 
                Terminal.UID, 
                false, 
                Vector3.zero);

            Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(Terminal.m_GiveKeyQuestEventId));

            Terminal.m_SafeDoor.CmdSetLockState(false);
            Terminal.m_SafeDoor.CmdOpen();
          } else if (Data.Timer < 0f && Locator.QuestSystem.CheckQuestItem(Terminal.m_KeyPrefabId)) {
            Terminal.AuthSetState(Terminal.AfterPickingCardState);
          }
        }
      }

      public override void UpdateVisualState() {
        base.UpdateVisualState();

        Terminal.Animator.SetTrigger(ANIM_WAITING_IDLE);
      }
    }

    public class AfterPickingCard : NewTerminalState<GabrielManTerminal> {
      public override string Id { get { return "AfterPickingCard"; } }

      public AfterPickingCard(GabrielManTerminal terminal) : base(terminal) { }

      private float m_MonologueDuration = -1f;
      private float MonologueDuration {
        get {
          // Same caching rule as in Speaking, summed over the after-pickup phrases.
          return m_MonologueDuration > 0 ? m_MonologueDuration : (m_MonologueDuration = Terminal.m_GabrielPhrasesAfterPickingCard.Length == 0 ? 0f : Terminal.m_GabrielPhrasesAfterPickingCard.Aggregate(0f, (sum, pie) => sum + pie.LifeTime));
        }
      }

      public override void AuthEnterState() {
        base.AuthEnterState();

        Terminal.CmdSay(Terminal.m_GabrielPhrasesAfterPickingCard);
        Data.Timer = Terminal.StartTimeout();
      }

      public override void VisualEnterState() {
        base.VisualEnterState();

        Terminal.Animator.SetTrigger(ANIM_WAITING_IDLE);
      }

      public override void OnUpdate() {
        base.OnUpdate();

        if (HasAuthority) {
          // When the last line's time runs out, the terminal goes Inactive, which defines no
          // transition of its own.
          if (Terminal.AuthCheckTimeout(ref Data.Timer, MonologueDuration)) {
            Terminal.AuthSetState(Terminal.InactiveState);
          }
        }
      }

      public override void UpdateVisualState() {
        base.UpdateVisualState();

        Terminal.Animator.SetTrigger(ANIM_WAITING_IDLE);
      }
    }

    public class Inactive : NewTerminalState<GabrielManTerminal> {
      public Inactive(GabrielManTerminal terminal) : base(terminal) { }
      public override string Id { get { return "Inactive"; } }

      public override void AuthEnterState() {
        base.AuthEnterState();

        // Requests the deactivation sound once on entry, with 10 as the second argument.
        Terminal.Sound.CmdPlay(Terminal.m_DeactivationSoundId, 10f);
      }

      public override void VisualEnterState() {
        base.VisualEnterState();

        // Light and mesh are hidden both on entry and on refresh, so every client shows the
        // switched-off hologram.
        Terminal.m_HologramProjectorLight.enabled = false;
        Terminal.m_HologramMesh.SetActive(false);
      }

      public override void UpdateVisualState() {
        base.UpdateVisualState();

        Terminal.m_HologramProjectorLight.enabled = false;
        Terminal.m_HologramMesh.SetActive(false);
      }
    }

    #endregion

    #region helpers
    /// <summary>
    /// Stops any monologue still running before starting the new one, so two sequences never
    /// interleave on this component.
    /// </summary>
    private void CmdSay(params Phrase[] phrases) {
      if (m_SpeakingRoutine != null) {
        StopCoroutine(m_SpeakingRoutine);
      }

      m_SpeakingRoutine = StartCoroutine(CmdSayRoutine(phrases));
    }

    /// <summary>
    /// For each phrase, shows a popup via RPC, sends a subtitle command to each Player found in the
    /// subtitles box, then waits LifeTime seconds. Players who enter the zone mid-phrase get
    /// subtitles only from the next phrase.
    /// </summary>
    private IEnumerator CmdSayRoutine(params Phrase[] phrases) {
      foreach (var phrase in phrases) {
        ShowPopupViaRpc(phrase.Text, phrase.LifeTime);

        // 1 << the layer index builds a mask holding only the Player layer bit.
        var playersInArea = SubtitlesTrigger.GetObjectsInArea<Player>(m_GabrielSubtitlesZone, 1 << LayerMask.NameToLayer("Player"));
        foreach (var player in playersInArea) {
          player.SendCommand(new Transport.ShowSubtitlesCmd { Name = m_GabrielNameLocalizationKey, Text = phrase.Text, Time = phrase.LifeTime });
        }

        yield return new WaitForSeconds(phrase.LifeTime);
      }
    }
    #endregion
  }
}
