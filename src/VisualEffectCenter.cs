/*
 * Spawns visual effects across the network. A client calls a Cmd method, which can optionally
 * predict the effect by playing it locally at once and stamping its own client id on the command.
 * The command handler relays the effect as an RPC on the reliable sequenced channel, and the RPC
 * handler plays it everywhere except on the client that predicted it, so that client does not see
 * it twice. PlayVisualEffect takes a pooled effect by type name, overrides its lifetime when a
 * duration is given, and attaches it to the object with the given UID if one is found.
 */
using NetObjects;
using Transport;
using UnityEngine;
using KeyValueStorage;

public class VisualEffectCenter : NetBehaviourWithoutData
{
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // Handlers are registered here, so commands and RPCs for this object are only handled
        // after OnInit.
        Identity.RegisterCommandHandler<VisualEffectPlayCmd>(ReceivePlayCmd);
        Identity.RegisterRPCHandler<VisualEffectPlayRpc>(ReceivePlayRpc);
    }

    public void CmdPlayAtOffset(VisualEffectType type, NetBehaviour parent, Vector3 offset, float duration = 0, bool predict = false)
    {
        if (predict)
            PlayVisualEffect(type, parent.transform.position + offset, duration, parent.UID);
        SendCommand(new VisualEffectPlayCmd
        {
            Type = type,
            Point = parent.transform.position + offset,  
            Parent = parent.UID,
            Duration = duration,
            PredictedClient = predict ? LocalClient.MyId.Value : ClientId.Invalid.Value
        });
    }  

    public void CmdPlayAtPosition(VisualEffectType type, Vector3 point, float duration = 0, bool predict = false)
    {
        if (predict)
            PlayVisualEffect(type, point, duration, UID.Invalid);
        SendCommand(new VisualEffectPlayCmd
        {
            Type = type,
            Point = point,
            Duration = duration,
            PredictedClient = predict ? LocalClient.MyId.Value : ClientId.Invalid.Value
        });
    }

    private void ReceivePlayCmd(VisualEffectPlayCmd cmd)
    {
        // Relayed with everybodyElse set, on the reliable sequenced channel so effects keep their
        // order.
        SendRpc(new VisualEffectPlayRpc
            {
                Type = cmd.Type, 
                Point = cmd.Point, 
                Duration = cmd.Duration, 
                Parent = cmd.Parent,
                PredictedClient = cmd.PredictedClient
            }, 
            everybodyElse: true, 
            channel: Channel.ReliableSequenced);
    }

    private void ReceivePlayRpc(VisualEffectPlayRpc rpc)
    {
        // Without prediction, PredictedClient is ClientId.Invalid, so every receiver plays the
        // effect.
        if (rpc.PredictedClient != LocalClient.MyId.Value)
            PlayVisualEffect(rpc.Type, rpc.Point, rpc.Duration, rpc.Parent);
    }

    private void PlayVisualEffect(VisualEffectType type, Vector3 point, float duration, UID parentUID)
    {
        // The pool key is the enum value's name.
        var vfx = Pool.Pop<VisualEffect>(type.ToString());
        // A duration of 0 keeps the prefab's own lifeTime.
        if(duration != 0)
            vfx.lifeTime = duration;
        
        Transform parent = null;

        if (parentUID.IsValid)
        {
            // If no object has this UID, the effect plays unparented at the world point.
            NetBehaviour parentObj = Locator.ObjectCreator.Get(parentUID);
            if (parentObj != null) parent = parentObj.transform;
        }

        if (parent != null)
        {
            vfx.transform.SetParent(parent, false);
            // The world-space offset from the parent is used as the local position; for example,
            // point (5,1,5) with the parent at (5,0,5) gives (0,1,0).
            vfx.transform.localPosition = point - parent.position;
        }
        
        // Play sets the world position to point again, so the effect starts at point in world
        // space wherever it is parented.
        vfx.Play(point);
    }
}
