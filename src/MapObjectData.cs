/*
 * Describes one map marker and moves it over the network: its identity, position, type, view and
 * tile-dependency codes, quest references, zone radius and icon flags. Serialize and Deserialize
 * must keep the same field order. EqualsByValue lets MapControllerData tell changed markers from
 * unchanged ones.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class MapObjectData
{
    public KeyValueStorage.UID UID;
    public Vector3 Position;
    public MapObjectType Type;
    public MapObjectViewType ViewType;
    public MapObjectTileDependencyType TileDependency;
    public string QuestID;
    public string QuestStepID;
    public uint ZoneRadius;
    public bool DefaultIcon;
    public ushort TileCode;

    public override string ToString()
    {
        return string.Format("UID: {0}, ID: {1}, POS: {2}", this.UID, this.Type, this.Position);
    }

    /// <summary>
    /// Enums go out as single bytes and the radius as a packed integer; any field added here must
    /// be read at the same position in Deserialize.
    /// </summary>
    public void Serialize(NetworkWriter w)
    {
        w.Write((uint) this.UID);
        NetTransformData.SerializePosition(w, this.Position, false);
        w.Write((byte) this.Type);
        w.Write((byte) this.ViewType);
        w.Write((byte) this.TileDependency);
        w.Write(this.QuestID);
        w.Write(this.QuestStepID);
        w.WritePackedUInt32(this.ZoneRadius);
        w.Write(this.DefaultIcon);
        w.Write(this.TileCode);
    }

    public static MapObjectData Deserialize(NetworkReader r)
    {
        return new MapObjectData()
        {
            UID = (KeyValueStorage.UID) r.ReadUInt32(),
            Position = NetTransformData.DeserializePosition(r, false),
            Type = (MapObjectType) r.ReadByte(),
            ViewType = (MapObjectViewType) r.ReadByte(),
            TileDependency = (MapObjectTileDependencyType) r.ReadByte(),
            QuestID = r.ReadString(),
            QuestStepID = r.ReadString(),
            ZoneRadius = r.ReadPackedUInt32(),
            DefaultIcon = r.ReadBoolean(),
            TileCode = r.ReadUInt16()
        };
    }

    /// <summary>
    /// Compares every field, including UID, so two objects are equal only when all fields match.
    /// Position uses Vector3.Equals, which is exact rather than tolerance-based, strings compare by
    /// value, and null returns false.
    /// </summary>
    public bool EqualsByValue(MapObjectData data)
    {
        return data != null && this.UID.Equals((object) data.UID) && (this.Position.Equals(data.Position) && this.Type == data.Type) && (this.ViewType == data.ViewType && this.TileDependency == data.TileDependency && (this.QuestID == data.QuestID && this.QuestStepID == data.QuestStepID) && ((int) this.ZoneRadius == (int) data.ZoneRadius && this.DefaultIcon == data.DefaultIcon && this.TileCode == data.TileCode));
    }
}
