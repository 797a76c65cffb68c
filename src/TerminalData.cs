/*
 * Network data for a terminal: its state, an item flag, a block time and a popup-disable flag. It
 * raises StateChangedInData when deserialization changes the state.
 */
using System;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

public class TerminalData : UsableData
{
    public TerminalState State;
    public bool WithItem;
    public float LastSharedBlockTime;
    public bool DisablePopup;
    /// <summary>
    /// The empty default handler lets Invoke run without a null check.
    /// </summary>
    public event Action<TerminalState> StateChangedInData = delegate { };

    public override NetDataType DataType => NetDataType.Terminal;

    public override string ToString()
    {
        return "STATE: " + State +" ITEM: " + WithItem.ToString() + " BLOCK TIME: "+ LastSharedBlockTime+" DISABLE POPUP: " + DisablePopup.ToString();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        
        // The state is written as a single byte, and Deserialize must read the fields in this same
        // order.
        writer.Write((byte)State);
        writer.Write(WithItem);
        writer.Write(LastSharedBlockTime);
        writer.Write(DisablePopup);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);

        // The event fires only when the received state differs from the held one. It fires before
        // WithItem and the other fields are read, so handlers still see their previous values.
        var previousState = State;

        State = (TerminalState)reader.ReadByte();

        if (previousState != State)
        {
            StateChangedInData.Invoke(State);
        }

        WithItem = reader.ReadBoolean();
        LastSharedBlockTime = reader.ReadSingle();
        DisablePopup = reader.ReadBoolean();
    }
}
