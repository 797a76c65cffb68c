/*
 * Carries the player list and per-client ping times as one network payload; Serialize writes the
 * list and then the dictionary, and Deserialize reads them back in that order, replacing both
 * collections.
 */
using System.Collections.Generic;
using Transport;
using NetObjects;
using System.Linq;
using KeyValueStorage;

public class ServerDirectorData : NetData {

    public override NetDataType DataType {
        get {
            return NetDataType.ServerDirector;
        }
    }

    public List<PlayerInfo> PlayerInfos = new List<PlayerInfo>();
    public Dictionary<ClientId, float> Pings = new Dictionary<ClientId, float>();

    public override void Serialize(NetworkWriter writer) {
        SerializeList<PlayerInfo>(writer, PlayerInfos, (w, i) => { i.Serialize(w); });
        // Each key is written as its raw byte and each ping as a float, matching the byte and
        // single reads in Deserialize.
        SerializeDictionary<ClientId, float>(writer, Pings, (w, c) => { w.Write(c.Value); }, (w, p) => { w.Write(p); });
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion) {
        PlayerInfos = DeserializeList<PlayerInfo>(reader, (r) => new PlayerInfo(r)).ToList();
        Pings = DeserializeDictionary<ClientId, float>(reader, (r) => new ClientId(r.ReadByte()), (r) => r.ReadSingle());
    }

}
