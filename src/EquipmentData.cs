/*
 * Holds the equipment slots as one network data block: eight optional items, the equipped weapon
 * slot and the UID of the created weapon object. Deserialize reads the fields in exactly the order
 * Serialize writes them, so the two must change together.
 */
using NetObjects;
using Transport;

public class EquipmentData : NetData
{
    public override NetDataType DataType => NetDataType.Equipment;

    public Item Helm;
    public Item Armor;
    public Item Arrow;
    public Item Boots;
    public Item FirstTool;
    public Item SecondTool;
    public Item FirstWeapon;
    public Item SecondWeapon;
    public DoubleSlotType EquippedWeaponType;
    /// <summary>
    /// Starts as Invalid until a weapon object UID is assigned.
    /// </summary>
    public KeyValueStorage.UID CurrentCreatedWeaponObjectUID = KeyValueStorage.UID.Invalid;

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        // Each slot is a presence boolean followed by the item only when it is true. When the
        // boolean is false, the slot is set to null.
        Helm = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        Armor = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        Arrow = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        Boots = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        FirstTool = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        SecondTool = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        FirstWeapon = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        SecondWeapon = reader.ReadBoolean() ? new Item(reader, formatVersion) : null;
        // The enum travels as a plain int32, while the UID uses the packed uint32 form, which must
        // match how Serialize writes each one.
        EquippedWeaponType = (DoubleSlotType)reader.ReadInt32();
        CurrentCreatedWeaponObjectUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }

    public override void Serialize(NetworkWriter writer)
    {
        // Writes the flag first so the reader knows whether item bytes follow. A null slot costs
        // only that boolean.
        writer.Write(Helm != null);
        if (Helm != null)
        {
            Helm.Serialize(writer, true);
        }

        writer.Write(Armor != null);
        if (Armor != null)
        {
            Armor.Serialize(writer, true);
        }

        writer.Write(Arrow != null);
        if (Arrow != null)
        {
            Arrow.Serialize(writer, true);
        }

        writer.Write(Boots != null);
        if (Boots != null)
        {
            Boots.Serialize(writer, true);
        }

        writer.Write(FirstTool != null);
        if (FirstTool != null)
        {
            FirstTool.Serialize(writer, true);
        }

        writer.Write(SecondTool != null);
        if (SecondTool != null)
        {
            SecondTool.Serialize(writer, true);
        }

        writer.Write(FirstWeapon != null);
        if (FirstWeapon != null)
        {
            FirstWeapon.Serialize(writer, true);
        }

        writer.Write(SecondWeapon != null);
        if (SecondWeapon != null)
        {
            SecondWeapon.Serialize(writer, true);
        }

        // Written after all eight slots, in the same order that Deserialize reads them.
        writer.Write((int) EquippedWeaponType);
        writer.WritePackedUInt32((uint)CurrentCreatedWeaponObjectUID);
    }
}
