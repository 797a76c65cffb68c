/*
 * Adds network use on top of Usable<TData>. UsableCmd turns a local Perform into a command to the
 * authority. The authority's registered handler calls AuthPerform, which raises UsedAuth with the
 * resolved player. UsableCmdRpc also broadcasts an RPC from AuthPerform so that each peer's
 * ReceivePerformRpc runs. The with-item path mirrors this with its own command and event. Handlers
 * are registered in OnInit, so OnInit must run before commands or RPCs arrive.
 */
using System;
using NetObjects;
using UnityEngine;

/// <summary>
/// The default form, using plain UsableData and UsablePerformRpc.
/// </summary>
public abstract class UsableCmdRpc : UsableCmdRpc<UsableData> { }

public abstract class UsableCmdRpc<TData, TRpc> : UsableCmd<TData> 
    where TData : UsableData, new()
    where TRpc : Transport.UsablePerformRpcAbstract, new()
{
    protected abstract void ReceivePerformRpc(TRpc rpc);

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterRPCHandler<TRpc>(ReceivePerformRpc);
    }

    public override void AuthPerform(KeyValueStorage.UID sender)
    {
        // Without authority the method returns before base runs, so neither the event nor the RPC
        // happens there.
        if (!HasAuthority) return;

        base.AuthPerform(sender);

        var rpc = new TRpc() { Sender = sender };
        SendRpc(rpc, useHistory: true);
    }

    public override void AuthPerformWithItem(KeyValueStorage.UID sender, Item item)
    {
        if (!HasAuthority) return;
        base.AuthPerformWithItem(sender, item);

        var rpc = new Transport.UsablePerformWithItemRpc() { Sender = sender, Item = item };
        SendRpc(rpc, useHistory: true);
    }
}

public abstract class UsableCmdRpc<TData> : UsableCmdRpc<TData, Transport.UsablePerformRpc> where TData : UsableData, new()
{
}

public abstract class UsableCmd<TData> : Usable<TData>, IUsableCmd where TData : UsableData, new()
{
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<Transport.UsablePerformCmd>(ReceivePerformCmd);
        Identity.RegisterCommandHandler<Transport.UsablePerformWithItemCmd>(ReceivePerformWithItemCmd);
    }

    public override void Perform(KeyValueStorage.UID sender)
    {
        base.Perform(sender);

        var cmd = new Transport.UsablePerformCmd();
        // An invalid sender leaves the command's Sender at its default.
        if (sender.IsValid) cmd.Sender = sender;

        SendCommand(cmd);
    }

    public override void PerformWithItem(KeyValueStorage.UID sender, Item item)
    {
        // A null item sends nothing.
        if (item == null) return;

        base.PerformWithItem(sender, item);

        var cmd = new Transport.UsablePerformWithItemCmd();
        if (sender.IsValid) cmd.Sender = sender;
        cmd.Item = item;

        SendCommand(cmd);
    }

    private void ReceivePerformCmd(Transport.UsablePerformCmd cmd)
    {
        // Exceptions from AuthPerform are caught and logged with this object's name, so they do
        // not leave the command handler.
        try { AuthPerform(cmd.Sender); }
        catch (Exception e) { Debug.LogErrorFormat("{0} AuthPerform: {1}", name, e); }
    }

    private void ReceivePerformWithItemCmd(Transport.UsablePerformWithItemCmd cmd)
    {
        AuthPerformWithItem(cmd.Sender, cmd.Item);
    }

    protected UsableCmd() { }

    /// <summary>
    /// These convenience overloads pass UID.Invalid when there is no acting player.
    /// </summary>
    public void Perform()
    {
        Perform(KeyValueStorage.UID.Invalid);
    }

    public void AuthPerform()
    {
        AuthPerform(KeyValueStorage.UID.Invalid);
    }

    public void AuthPerformWithItem(Item item)
    {
        AuthPerformWithItem(KeyValueStorage.UID.Invalid, item);
    }

    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check.
    /// </summary>
    public event Action<Player> UsedAuth = a =>
	{ };

    public event Action<Player, Item> UsedWithItemAuth = (a, b) =>
	{ };

    public virtual void AuthPerform(KeyValueStorage.UID sender)
    {
        if (!HasAuthority) return;
        var player = Locator.ObjectCreator.Get<Player>(sender);
        UsedAuth(player);
    }
    public virtual void AuthPerformWithItem(KeyValueStorage.UID sender, Item item)
    {
        if (!HasAuthority) return;
        var player = Locator.ObjectCreator.Get<Player>(sender);
        UsedWithItemAuth(player, item);
    }
}

public abstract class Usable : Usable<UsableData>
{
}
