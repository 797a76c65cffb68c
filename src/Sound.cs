/*
 * Plays sounds for a networked object. Cmd methods send commands whose handlers send matching
 * RPCs. Play RPCs resolve a clip key through AudioSystem and play it either on a pooled
 * OverlaySound at this position or on the object's own AudioSource, which Source adds on demand.
 * Looped plays are also recorded in SoundData, so PlaySoundOnInit restarts the loop on objects
 * initialized later; any stop clears that record. Local methods play on this machine only and send
 * no messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using UnityEngine;
using UnityEngine.Networking;
using NetObjects;
using Transport;

/// <summary>
///   <para>This component will output sound to the environment with the <see cref="T:UnityEngine.AudioListener" />.</para>
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(IObjectModel))]
public class Sound : NetBehaviour<SoundData>
{
    /// <summary>
    /// SoundTypes that play on the object's own AudioSource, so a new one cuts off the last and can
    /// be looped or stopped; every other type goes to a pooled overlay.
    /// </summary>
    List<SoundType> m_Single = new List<SoundType> {
        SoundType.Run,
        SoundType.Stoning,
        SoundType.Transforming,
        SoundType.ImpactOnTerrain,
        SoundType.AxeSwing,
    };

    /// <summary>
    /// Fired when Source adds an AudioSource, after which all subscribers are dropped, so each
    /// subscription sees at most one creation.
    /// </summary>
    public event Action<AudioSource> OnAudioSourceCreate = (a) => { };

    private string m_Id;

    string Id
    {
        get
        {
            // The model id is read once and cached; it is the actor id for the per-actor sound
            // table.
            return (m_Id = m_Id ?? GetComponent<IObjectModel>().id);
        }
    }

    Dictionary<string, AudioClip> m_Clips;

    public virtual bool IsAudioSourceInitialzed
    {
        get; protected set;
    }

    public bool IsPlayingLooped => Data.IsPlayingLooped;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // The handlers are in place before the synced loop state is replayed.
        Identity.RegisterCommandHandler<SoundPlayCmd>(ReceivePlayCmd);
        Identity.RegisterRPCHandler<SoundPlayRpc>(ReceivePlayRpc);
        Identity.RegisterCommandHandler<SoundStopCmd>(ReceiveStopCmd);
        Identity.RegisterRPCHandler<SoundStopRpc>(ReceiveStopRpc);
        Identity.RegisterCommandHandler<SoundPlaySelectivelyCmd>(RecievePlaySelectivelyCmd);
        Identity.RegisterRPCHandler<SoundPlaySelectivelyRpc>(RecievePlaySelectivelyRpc);
        PlaySoundOnInit();
    }

    public static float RandomPitch()
    {
        // Up to 20% below or above normal pitch.
        return UnityEngine.Random.Range(0.8f, 1.2f);
    }

    AudioSource Source(GameObject obj)
    {
        var src = obj.GetComponent<AudioSource>();
        // Only a newly added source is set fully 3D with custom rolloff; an existing source is
        // left as it is.
        if (src == null)
        {
            src = obj.AddComponent<AudioSource>();
            src.spatialBlend = 1f;
            src.rolloffMode = AudioRolloffMode.Custom;
            OnAudioSourceCreate(src);
            OnAudioSourceCreate = (a) => { };
        }
        IsAudioSourceInitialzed = true;
        return src;
    }

    void PlaySoundOnInit()
    {
        // Replays a loop recorded in SoundData; a clip key that no longer resolves plays nothing.
        if (Data.IsPlayingLooped)
        {
            var clip = AudioSystem.GetInstance().ClipById(Data.ClipId);
            if (clip == null)
                return;
            if (Data.IsOverlay)
            {
                var overlaySound = Pool.Pop<OverlaySound>("OverlaySound");
                if (overlaySound != null)
                {
                    overlaySound.Play(clip, transform.position, Data.Distance);
                }
            }
            else
            {
                var src = Source(this.gameObject);
                src.maxDistance = Data.Distance;
                src.loop = true;
                src.clip = clip;
                if (Data.ShufflePitch)
                {
                    src.pitch = RandomPitch();
                }
                src.PlayWithLog();
            }
        }
    }

    public void CmdLoop(SoundType type, float distance = 10)
    {
        // The positional bools differ between overloads: here they are loop and shufflePitch,
        // while CmdLoop(string) passes isOverlay false and loop true.
        CmdPlay(type, distance, true, true);
    }

    public void CmdLoop(string sound, float distance = 10)
    {
        CmdPlay(sound, distance, false, true);
    }

    public void CmdPlayAmbient(SoundType type, float distance = 10)
    {
        // Only this machine's source is checked, and Source creates one if the object has none.
        if (Source(this.gameObject).isPlaying)
        {
            return;
        }
        CmdPlay(type, distance, false, true);
    }

    public void CmdPlay(SoundType type, float distance = 10, bool loop = false, bool shufflePitch = true)
    {
        this.SendCommand(new SoundPlayCmd()
        {
            ClipId = AudioSystem.GetInstance().ClipId(Id, type.ToString()),
            Distance = distance,
            IsOverlay = !m_Single.Contains(type),
            ShufflePitch = shufflePitch,
            Loop = loop,
        });
    }

    public static SoundPlayCmd CreateCmdPlay(string sound, float distance = 10, bool isOverlay = true, bool loop = false)
    {
        return new SoundPlayCmd()
        {
            ClipId = AudioSystem.GetInstance().ClipId(sound),
            Distance = distance,
            IsOverlay = isOverlay,
            ShufflePitch = false,
            Loop = loop,
        };
    }

    public void CmdPlay(string sound, float distance = 10, bool isOverlay = true, bool loop = false)
    {
        this.SendCommand(CreateCmdPlay(sound, distance, isOverlay, loop));
    }

    //UID переменная для getComponent
    public void CmdPlaySelectively(string sound, UID backgroundReciever, float distance = 10, bool isOverlay = true)
    {
        this.SendCommand(new SoundPlaySelectivelyCmd()
        {
            ClipId = sound,
            BackgroundReciever = backgroundReciever,
            Distance = distance,
            IsOverlay = isOverlay,
            ShufflePitch = false,
            Loop = false,
        });
    }

    public void AuthPlaySelectively(string sound, UID backgroundReciever, float distance = 10, bool isOverlay = true)
    {
        // Without authority the call does nothing; the command handler routes through here.
        if (!HasAuthority) return;

        this.SendRpc(new SoundPlaySelectivelyRpc()
        {
            ClipId = sound,
            BackgroundReciever = backgroundReciever,
            Distance = distance,
            IsOverlay = isOverlay,
            ShufflePitch = false,
            Loop = false,
        }, true);
    }

    public void CmdStopLoop()
    {
        // Receivers only turn looping off, so the current pass finishes, while CmdStop stops at
        // once. Both clear the recorded loop.
        this.SendCommand(new SoundStopCmd() { OnlyStopLoop = true });
    }

    public void CmdStop()
    {
        this.SendCommand(new SoundStopCmd() { OnlyStopLoop = false });
    }

    void ReceivePlayCmd(SoundPlayCmd cmd)
    {
        this.SendRpc(new SoundPlayRpc()
        {
            ClipId = cmd.ClipId,
            Distance = cmd.Distance,
            IsOverlay = cmd.IsOverlay,
            ShufflePitch = cmd.ShufflePitch,
            Loop = cmd.Loop,
        }, true);

        // Only looped plays are recorded, so one-shots are not replayed by PlaySoundOnInit.
        if (cmd.Loop)
        {
            Data.IsPlayingLooped = true;
            Data.ClipId = cmd.ClipId;
            Data.Distance = cmd.Distance;
            Data.IsOverlay = cmd.IsOverlay;
            Data.ShufflePitch = cmd.ShufflePitch;
            SetDirty("PlayLoopedSound");
        }
    }

    void ReceiveStopCmd(SoundStopCmd cmd)
    {
        this.SendRpc(new SoundStopRpc() { OnlyStopLoop = cmd.OnlyStopLoop }, true);

        Data.IsPlayingLooped = false;
        SetDirty("StopLoopedSound");
    }

    void RecievePlaySelectivelyCmd(SoundPlaySelectivelyCmd cmd)
    {
        AuthPlaySelectively(cmd.ClipId, cmd.BackgroundReciever, cmd.Distance, cmd.IsOverlay);
    }

    void ReceivePlayRpc(SoundPlayRpc rpc)
    {
        var clip = AudioSystem.GetInstance().ClipById(rpc.ClipId);
        if (clip == null)
            return;
        if (rpc.IsOverlay)
        {
            var overlaySound = Pool.Pop<OverlaySound>("OverlaySound");
            if (overlaySound != null)
            {
                overlaySound.Play(clip, transform.position, rpc.Distance, 1, rpc.ShufflePitch);
            }
        }
        else
        {
            // The object's own source is reused and its clip replaced; with ShufflePitch false,
            // the previous pitch stays.
            var src = Source(this.gameObject);
            src.maxDistance = rpc.Distance;
            src.loop = rpc.Loop;
            src.clip = clip;
            if (rpc.ShufflePitch)
            {
                src.pitch = RandomPitch();
            }
            src.PlayWithLog();
        }
    }

    void ReceiveStopRpc(SoundStopRpc rpc)
    {
        if (rpc.OnlyStopLoop)
        {
            Source(this.gameObject).loop = false;
        }
        else
        {
            Source(this.gameObject).Stop();
        }
    }

    void RecievePlaySelectivelyRpc(SoundPlaySelectivelyRpc rpc)
    {
        Player player;
        player = Locator.ObjectCreator.Get<Player>(rpc.BackgroundReciever);
        // If the addressed player has authority here, it hears the sound by name as a 2D
        // BackgroundSound. Everyone else hears it at this position, and overlays here always use a
        // random pitch.
        if (player != null && player.HasAuthority)
        {
            BackgroundSound.instance.PlaySound(rpc.ClipId);
        }
        else
        {
            // Name to key in the default table, then key to clip.
            var clip = AudioSystem.GetInstance().ClipById(AudioSystem.GetInstance().ClipId(rpc.ClipId));
            if (clip == null)
                return;
            if (rpc.IsOverlay)
            {
                var overlaySound = Pool.Pop<OverlaySound>("OverlaySound");
                if (overlaySound != null)
                {
                    overlaySound.Play(clip, transform.position, rpc.Distance, 1, true);
                }
            }
            else
            {
                var src = Source(this.gameObject);
                src.maxDistance = rpc.Distance;
                src.loop = rpc.Loop;
                src.clip = clip;
                if (rpc.ShufflePitch)
                {
                    src.pitch = RandomPitch();
                }
                src.PlayWithLog();
            }
        }
    }

    /// <summary>
    /// Plays only on this machine, on any GameObject's source, and resolves the name through the
    /// obsolete default-table lookup.
    /// </summary>
    public void LocalPlay(GameObject actor, string sound, float distance = 10)
    {
        var src = Source(actor);
        src.clip = AudioSystem.GetInstance().Clip(sound);
        src.loop = false;
        src.maxDistance = distance;
        src.PlayWithLog();
    }

    public void LocalLoop(GameObject actor, string sound, float distance = 10)
    {
        var src = Source(actor);
        src.maxDistance = distance;
        src.loop = true;
        src.clip = AudioSystem.GetInstance().Clip(sound);
        src.PlayWithLog();
    }

    public void LocalStop(GameObject actor)
    {
        Source(actor).Stop();
    }
}
