/*
 * Declares three save and load messages built directly on CustomMsgBase rather than on the command
 * or RPC bases. LoadGameRequest has no payload; SaveGameForAllRequest sends a list of PlayerInfo
 * followed by a progress float; SaveGameMsg sends survived days followed by progress.
 */
using System.Collections.Generic;
using Transport;


public class LoadGameRequest : CustomMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.LoadGameRequestMsg;
}

public class SaveGameForAllRequest : CustomMsgBase
{
    public List<PlayerInfo> Infos;
    public float Progress;
    
    public override CustomMsgType MsgType => CustomMsgType.SaveGameForAllRequestMsg;
    
    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        // Each element is written by its own Serialize through the callback and rebuilt on read by
        // the PlayerInfo constructor, so the two must agree element by element; Progress is read
        // only after the whole list.
        NetObjects.NetData.SerializeList(writer, Infos, (w, i) => i.Serialize(w));
        writer.Write(Progress);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        
        Infos = NetObjects.NetData.DeserializeList(reader, r => new PlayerInfo(r));
        Progress = reader.ReadSingle();
    }
}

public class SaveGameMsg : CustomMsgBase
{
    public int DaysSurvived;
    public float Progress;
    
    public override CustomMsgType MsgType => CustomMsgType.SendSaveGameMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        
        writer.Write(DaysSurvived);
        writer.Write(Progress);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        
        // Fields are read in write order: a 32-bit int, then a float.
        DaysSurvived = reader.ReadInt32();
        Progress = reader.ReadSingle();
    }
}
