/*
 * Fans network commands out to subscribers on one networked object. OnInit registers a handler for
 * each listed command type. Each incoming command first becomes an RPC if a converter exists for
 * its type, and is then resent as a command to every UID listed for that type in the synced
 * Data.CommandHandlers. Subscriptions change only through a BroadcasterRegisterCmd, which
 * ReceiveRegisterCmd applies to Data before marking it dirty. Local code listens for RPCs through
 * the static helpers, which go through the instance stored at the end of OnInit.
 */
using System;
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;

public class Broadcaster : NetBehaviour<BroadcasterData>
{
    /// <summary>
    /// Set as the last step of OnInit and read by the static helpers, so LocalSubscribeRpc and
    /// LocalUnsubscribeRpc need an initialized instance.
    /// </summary>
    private static Broadcaster m_Instance;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Identity.RegisterCommandHandler<BroadcasterRegisterCmd>(ReceiveRegisterCmd);
        Identity.RegisterCommandHandler<BigGatesTerminalOpenedCmd>(ReceiveCmd<BigGatesTerminalOpenedCmd>);
        Identity.RegisterCommandHandler<LauraSayTriggerCmd>(ReceiveCmd<LauraSayTriggerCmd>);
        Identity.RegisterCommandHandler<LauraSayCmd>(ReceiveCmd<LauraSayCmd>);
        Identity.RegisterCommandHandler<LauraEmergencyCmd>(ReceiveCmd<LauraEmergencyCmd>);
        Identity.RegisterCommandHandler<LauraActivateTurretsCmd>(ReceiveCmd<LauraActivateTurretsCmd>);
        Identity.RegisterCommandHandler<LauraEnergyBlockCmd>(ReceiveCmd<LauraEnergyBlockCmd>);
        Identity.RegisterCommandHandler<LauraEntryTriggerCmd>(ReceiveCmd<LauraEntryTriggerCmd>);
        Identity.RegisterCommandHandler<LauraDeactivateCmd>(ReceiveCmd<LauraDeactivateCmd>);
        Identity.RegisterCommandHandler<GeneratorLightOnCmd>(ReceiveCmd<GeneratorLightOnCmd>);
        Identity.RegisterCommandHandler<DarkMatterAlertCmd>(ReceiveCmd<DarkMatterAlertCmd>);
        Identity.RegisterCommandHandler<LauraTurretTriggerCmd>(ReceiveCmd<LauraTurretTriggerCmd>);
        Identity.RegisterCommandHandler<LauraTurretEmptyCmd>(ReceiveCmd<LauraTurretEmptyCmd>);
        Identity.RegisterCommandHandler<AchievCounterUpdatedCmd>(ReceiveCmd<AchievCounterUpdatedCmd>);

        // Each of these pairs also gets a converter, so the command is answered with an RPC before
        // it is forwarded to subscribers.
        RegisterCmdRpc<LauraEmergencyCmd, LauraEmergencyRpc>();
        RegisterCmdRpc<LauraActivateTurretsCmd, LauraTurretShotRpc>();

        m_Instance = this;
    }

    /// <summary>
    /// One converter per command message type, keyed by MsgType cast to short; registering the same
    /// type again replaces the earlier converter.
    /// </summary>
    Dictionary<short, Func<CmdMsgBase, RpcMsgBase>> m_Converters = new Dictionary<short, Func<CmdMsgBase, RpcMsgBase>>();

    private void RegisterCmdRpc<TCmd, TRpc>(Func<CmdMsgBase, RpcMsgBase> converter = null) where TCmd : CmdMsgBase, new() where TRpc : RpcMsgBase, new()
    {
        // The default converter ignores the command's contents and returns a fresh, empty TRpc.
        if (converter == null) converter = _ => new TRpc();

        // A throwaway TCmd is built only to read its MsgType.
        m_Converters[(short)(new TCmd().MsgType)] = converter;

        Identity.RegisterCommandHandler<TCmd>(ReceiveCmd);
        Identity.RegisterRPCHandler<TRpc>(ReceiveRpc);
    }

    /// <summary>
    /// Local RPC listeners keyed by RPC message type; they live outside Data, so they are never
    /// serialized or synced.
    /// </summary>
    Dictionary<short, List<Action<RpcMsgBase>>> m_RpcSubscribers = new Dictionary<short, List<Action<RpcMsgBase>>>();

    /// <summary>
    /// The RPC goes out before forwarding. Forwarding reuses the same cmd object and overwrites
    /// Receiver before each send, so subscribers [A, B] give two sends, with Receiver A and then B.
    /// </summary>
    private void ReceiveCmd<T>(T cmd) where T : CmdMsgBase
    {
        if (m_Converters.ContainsKey((short)cmd.MsgType))
        {
            SendRpc(m_Converters[(short)cmd.MsgType](cmd));
        }

        if (Data.CommandHandlers.ContainsKey((short)cmd.MsgType))
        {
            List<UID> handlers = Data.CommandHandlers[(short)cmd.MsgType];

            foreach (var handler in handlers)
            {
                cmd.Receiver = (uint)handler;
                SendCommand(cmd);
            }
        }
    }

    private void ReceiveRpc<T>(T rpc) where T : RpcMsgBase
    {
        // A type with no listeners is ignored; listeners run in subscription order.
        if (m_RpcSubscribers.ContainsKey((short)rpc.MsgType))
        {
            foreach (var subs in m_RpcSubscribers[(short)rpc.MsgType])
            {
                subs(rpc);
            }
        }
    }

    public static void LocalSubscribeRpc<T>(Action<RpcMsgBase> handler) where T : RpcMsgBase, new()
    {
        m_Instance.SubscribeRpc<T>(handler);
    }

    public static void LocalUnsubscribeRpc<T>(Action<RpcMsgBase> handler) where T : RpcMsgBase, new()
    {
        m_Instance.UnsubscribeRpc<T>(handler);
    }

    public void SubscribeRpc<T>(Action<RpcMsgBase> handler) where T : RpcMsgBase, new()
    {
        var type = (short)(new T().MsgType);
        if (!m_RpcSubscribers.ContainsKey(type))
            m_RpcSubscribers[type] = new List<Action<RpcMsgBase>>();

        m_RpcSubscribers[type].Add(handler);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so a handler subscribed twice needs two
    /// unsubscribes.
    /// </summary>
    public void UnsubscribeRpc<T>(Action<RpcMsgBase> handler) where T : RpcMsgBase, new()
    {
        var type = (short)(new T().MsgType);
        List<Action<RpcMsgBase>> actions;
        if (m_RpcSubscribers.TryGetValue(type, out actions))
            actions.Remove(handler);
    }

    /// <summary>
    /// Does not touch Data directly; the change happens only when the sent command reaches
    /// ReceiveRegisterCmd.
    /// </summary>
    public void Subscribe(UID subscriber, CustomMsgType msgType)
    {
        SendCommand(new BroadcasterRegisterCmd
        {
            Subscriber = subscriber,
            SubscribeMsgType = (short)msgType,
            Operation = BroadcasterRegisterCmd.Op.AddSubscriber
        });
    }

    public void Unsubscribe(UID subscriber, CustomMsgType msgType)
    {
        SendCommand(new BroadcasterRegisterCmd
        {
            Subscriber = subscriber,
            SubscribeMsgType = (short)msgType,
            Operation = BroadcasterRegisterCmd.Op.RemoveSubscriber
        });
    }

    private void ReceiveRegisterCmd(BroadcasterRegisterCmd cmd)
    {
        switch (cmd.Operation)
        {
            case BroadcasterRegisterCmd.Op.AddSubscriber:
                // Lists allow duplicates, so a subscriber added twice gets each forwarded command
                // twice.
                if (!Data.CommandHandlers.ContainsKey(cmd.SubscribeMsgType))
                {
                    Data.CommandHandlers[cmd.SubscribeMsgType] = new List<UID>();
                }

                Data.CommandHandlers[cmd.SubscribeMsgType].Add(cmd.Subscriber);
                break;
            case BroadcasterRegisterCmd.Op.RemoveSubscriber:
                // Removes one occurrence; a list left empty stays in the dictionary.
                if (Data.CommandHandlers.ContainsKey(cmd.SubscribeMsgType))
                    Data.CommandHandlers[cmd.SubscribeMsgType].Remove(cmd.Subscriber);
                break;
        }

        // Reached for any Operation value, including ones the switch does not handle.
        SetDirty();
    }
}
