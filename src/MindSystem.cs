/*
 * Holds a player's one-shot inner thoughts and spoken lines, loaded from a JSON text asset into
 * MindSystemData. Speech acts only with authority and broadcasts an RPC whose handler raises
 * Speeched on receivers. Think runs for the player with authority, raises Thinked and can request
 * subtitles. Both mark an entry used when once is set, and an unknown or already used entry gives
 * null text. The data is loaded before creation, serialization and deserialization so the used
 * flags can be saved and restored.
 */
using System;
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;

public class MindSystem : NetBehaviour<MindSystemData>
{
    Player m_Player;
    Player Player { get { return m_Player ?? (m_Player = GetComponent<Player>()); } }

    /// <summary>
    /// Both events start with an empty handler, so raising them never needs a null check.
    /// </summary>
    public event Action<string> Thinked = suka => { };
    public event Action<string> Speeched = suka => { };

    [SerializeField] TextAsset m_DataText;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        // Remote speech arrives here as an RPC, and a ThinkCmdMsg command runs Think with its
        // fields.
        Identity.RegisterRPCHandler<SpeechRpcMsg>(s => { DoSpeech(s.SpeechId, s.Once); });
        Identity.RegisterCommandHandler<ThinkCmdMsg>(cmd => { Think(cmd.ThinkId, cmd.Once, cmd.WithSubs, cmd.SpeakerNameKey); });
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        // Load ignores repeat calls, so calling it in each of these hooks only makes sure the
        // dictionaries exist before data is read or written.
        Data.Load(m_DataText.text);
    }

    protected override void PreSerialize()
    {
        base.PreSerialize();
        Data.Load(m_DataText.text);
    }

    protected override void PreDeserialize()
    {
        base.PreDeserialize();
        Data.Load(m_DataText.text);
    }

    public void Speech(string speechId, bool once = true)
    {
        if (!HasAuthority)
            return;

        SendRpc(new SpeechRpcMsg { SpeechId = speechId, Once = once }, true, Channel.ReliableSequenced, true);
    }

    void DoSpeech(string speechId, bool once)
    {
        // Listeners get null when the id is unknown or already used.
        Speeched(InstMindObjectSpeech(speechId));
        if (once)
            Data.Speeches[speechId].used = true;
    }

    string InstMindObjectSpeech(string speechId)
    {
        if (!Data.Speeches.ContainsKey(speechId))
        {
            Debug.LogError("Unknown speech id: " + speechId);
            return null;
        }

        return Data.Speeches[speechId].used ? null : Data.Speeches[speechId].text.T();
    }

    public void Think(string thinkId, bool once = true, bool withSubs = false, string speakerNameKey = null)
    {
        if (!Player.HasAuthority)
            return;

        // An unknown or already used thought returns here, before any event or subtitle.
        if (!Data.Thinks.ContainsKey(thinkId) || Data.Thinks[thinkId].used)
            return;

        Dictionary<string, string> replacer = Player.Creatures.Name.PlayersCreatureReplacer(Player);
        // When the player's creature name is set, the text is built with the replacer; otherwise
        // it is built without one.
        string part = (Player.Creatures.Name == null) ? InstMindObjectThink(thinkId) : InstMindObjectThink(thinkId, replacer);

        Thinked(part);

        // Subtitles are sent as a command carrying the speaker key and the same text the listeners
        // got.
        if (withSubs)
            Player.SendCommand(new ShowSubtitlesCmd { Name = speakerNameKey, Text = part });

        if (once)
            Data.Thinks[thinkId].used = true;
    }

    string InstMindObjectThink(string thinkId)
    {
        if (!Data.Thinks.ContainsKey(thinkId))
        {
            Debug.LogError("Unknown thinks id: " + thinkId);
            return null;
        }

        return Data.Thinks[thinkId].used
           ? null
           : Data.Thinks[thinkId].text.T();
    }

    string InstMindObjectThink(string ThinkId, Dictionary<string, string> replacer)
    {
        return Data.Thinks[ThinkId].used
            ? null
            : Data.Thinks[ThinkId].text.T(replacer);
    }

    public void Creature(string creature)
    {
        // Each known creature name maps to a thought id prefixed with Meet, with once left true,
        // so each meeting thought fires a single time; any other name does nothing.
        switch (creature)
        {
            case "Wolf":
                Think("MeetWolf");
                break;

            case "WolfLeader":
                Think("MeetWolfLeader");
                break;

            case "Bear":
                Think("MeetBear");
                break;

            case "WhiteBear":
                Think("MeetWhiteBear");
                break;

            case "WolfMutant":
                Think("MeetWolfMutant");
                break;

            case "Drujok":
                Think("MeetDrujok");
                break;

            case "Mutant":
                Think("MeetMutant");
                break;

            case "Isaac":
                Think("MeetIsaac");
                break;
            case "Yeti":
                Think("MeetYeti");
                break;
            case "Smokeguy":
                Think("MeetSmokeguy");
                break;
            case "Sentinel":
                Think("MeetSentinel");
                break;
            default: break;
        }
    }
}
