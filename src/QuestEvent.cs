/*
 * Defines the game events that quest steps react to, with one nested subclass per kind, each
 * carrying at most one identifying string. Events compare by value: Equals(object) requires the
 * exact same runtime type and then defers to the subclass's protected Equals, while each
 * GetHashCode mixes the kind with that string. FromXML builds events from element attributes and
 * Legacy builds them from TaskDependency kinds. Serialize and Deserialize move them over the
 * network as a QuestEventType byte tag followed by the payload string, if the kind has one.
 */
using System;
using System.Xml;
using UnityEngine;
using Transport;

public abstract class QuestEvent
{
    /// <summary>
    /// Each member's position becomes the tag byte written by Serialize and read by Deserialize, so
    /// reordering or inserting members changes the network format. Pickup here is the tag for the
    /// PickUp class.
    /// </summary>
    protected enum QuestEventType
    {
        None,
        Pickup,
        Custom,
        Reach,
        LevelUp,
        Kill,
        Build,
        Research,
        Craft,
        Drop,
        CompleteQuest,
        Use,
        Collect,
        Equip,
        Roast
    }

    /// <summary>
    /// Called only after the public Equals has confirmed that evt has the same runtime type, which
    /// is why every override casts without checking.
    /// </summary>
    protected abstract bool Equals(QuestEvent evt);

    /// <summary>Method from Object.</summary>
    public override bool Equals(object other)
    {
        // Because the runtime types must match exactly, a Custom and a PickUp carrying the same
        // string are never equal.
        return (other is QuestEvent) &&
            other != null &&
            GetType() == other.GetType() &&
            this.Equals(other as QuestEvent);
    }

    protected static int HashCode(QuestEventType eventType, string value)
    {
        // Enum hashes are their underlying values, so Kill (5) and Build (6) with the same string
        // hash 17 apart. Overflow wraps silently in the default unchecked context.
        return 17 * eventType.GetHashCode() + value.GetHashCode();
    }

    public class None : QuestEvent
    {
        protected override bool Equals(QuestEvent evt)
        {
            // None carries no payload, so any two None events are equal.
            return true;
        }

        public override string ToString()
        {
            return "QuestEvent.None";
        }

        public override int GetHashCode()
        {
            // A constant hash keeps equal None events hashing alike.
            return QuestEventType.None.GetHashCode();
        }
    }

    public class PickUp : QuestEvent
    {
        public readonly string ItemID;

        public PickUp(string itemId)
        {
            ItemID = itemId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            // String == compares ordinally and case-sensitively, so item IDs must match exactly.
            return ((PickUp)evt).ItemID == ItemID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.PickUp({0})", ItemID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Pickup, ItemID);
        }
    }

    public class Custom : QuestEvent
    {
        public readonly string Value;

        public Custom(string value)
        {
            Value = value;
        }

        protected override bool Equals(QuestEvent evt)
        {
            // Custom events match on their free-form value alone, so every source that maps to
            // Custom shares one namespace.
            return ((Custom)evt).Value == Value;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Custom({0})", Value);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Custom, Value);
        }
    }

    public class Reach : QuestEvent
    {
        public readonly string TileID;
        /// <summary>
        /// The offset is not part of Equals, GetHashCode or the network form, so two Reach events
        /// on the same tile with different offsets are equal.
        /// </summary>
        public readonly Vector2 IconOffset;

        /// <summary>
        /// Both offsets default to 0, which is what Deserialize and Legacy produce.
        /// </summary>
        public Reach(string tileId, float offsetX = 0f, float offsetY = 0f)
        {
            TileID = tileId;
            IconOffset = new Vector2(offsetX, offsetY);
        }

        protected override bool Equals(QuestEvent evt)
        {
            // Matching uses TileID only; IconOffset is ignored.
            return ((Reach)evt).TileID == TileID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Reach({0})", TileID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Reach, TileID);
        }
    }

    public class LevelUp : QuestEvent
    {
        protected override bool Equals(QuestEvent evt)
        {
            // LevelUp carries no level number, so any LevelUp event matches any other.
            return true;
        }

        public override string ToString()
        {
            return "QuestEvent.LevelUp";
        }

        public override int GetHashCode()
        {
            // A constant hash, like None, because there is no payload to mix in.
            return QuestEventType.LevelUp.GetHashCode();
        }
    }

    public class Kill : QuestEvent
    {
        public readonly string CreatureID;

        public Kill(string creatureId)
        {
            CreatureID = creatureId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            // Compares creature IDs exactly; the count of kills is not part of the event.
            return ((Kill)evt).CreatureID == CreatureID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Kill({0})", CreatureID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Kill, CreatureID);
        }
    }

    public class Build : QuestEvent
    {
        public readonly string BuildingID;

        public Build(string buildingId)
        {
            BuildingID = buildingId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Build)evt).BuildingID == BuildingID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Build({0})", BuildingID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Build, BuildingID);
        }
    }

    public class Research : QuestEvent
    {
        public readonly string SkillID;

        public Research(string skillId)
        {
            SkillID = skillId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Research)evt).SkillID == SkillID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Research({0})", SkillID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Research, SkillID);
        }
    }

    public class Craft : QuestEvent
    {
        public readonly string RecipeID;

        public Craft(string recipeId)
        {
            RecipeID = recipeId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Craft)evt).RecipeID == RecipeID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Craft({0})", RecipeID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Craft, RecipeID);
        }
    }

    public class Drop : QuestEvent
    {
        public readonly string ItemID;

        public Drop(string itemId)
        {
            ItemID = itemId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Drop)evt).ItemID == ItemID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Drop({0})", ItemID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Drop, ItemID);
        }
    }

    public class CompleteQuest : QuestEvent
    {
        public readonly string QuestID;

        public CompleteQuest(string questId)
        {
            QuestID = questId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((CompleteQuest)evt).QuestID == QuestID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.CompleteQuest({0})", QuestID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.CompleteQuest, QuestID);
        }
    }

    public class Use : QuestEvent
    {
        public readonly string ItemID;

        public Use(string itemId)
        {
            ItemID = itemId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Use)evt).ItemID == ItemID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Use({0})", ItemID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Use, ItemID);
        }
    }

    public class Collect : QuestEvent
    {
        public readonly string ItemID;

        public Collect(string itemId)
        {
            ItemID = itemId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Collect)evt).ItemID == ItemID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Collect({0})", ItemID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Collect, ItemID);
        }
    }

    public class Equip : QuestEvent
    {
        public readonly string ItemID;

        public Equip(string itemId)
        {
            ItemID = itemId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Equip)evt).ItemID == ItemID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Equip({0})", ItemID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Equip, ItemID);
        }
    }

    public class Roast : QuestEvent
    {
        public readonly string RoastResultID;

        public Roast(string roastResultId)
        {
            RoastResultID = roastResultId;
        }

        protected override bool Equals(QuestEvent evt)
        {
            return ((Roast)evt).RoastResultID == RoastResultID;
        }

        public override string ToString()
        {
            return string.Format("QuestEvent.Roast({0})", RoastResultID);
        }

        public override int GetHashCode()
        {
            return QuestEvent.HashCode(QuestEventType.Roast, RoastResultID);
        }
    }

    public static QuestEvent FromXML(XmlNode xmlNode)
    {
        QuestEvent result;
        // The value is read for every kind, including None and LevelUp, which then ignore it.
        string value = xmlNode.GetAttrValue("value");
        // The event attribute is required. If it is absent, Attributes["event"] is null and
        // reading Value throws.
        string eventType = xmlNode.Attributes["event"].Value;
        // Names are matched case-sensitively. The XML spelling "PickUp" follows the class name,
        // not the Pickup enum member.
        switch (eventType)
        {
            case "None":
                result = new None();
                break;
            case "PickUp":
                result = new PickUp(value);
                break;
            case "Custom":
                result = new Custom(value);
                break;
            case "Reach":
                float offsetX;
                float offsetY;
                // Both offsets start at 0 and are parsed separately, so a missing or unparsable
                // offset_x still lets offset_y apply, and the reverse.
                offsetX = offsetY = 0f;
                try
                {
                    offsetX = xmlNode.GetAttrValue("offset_x", o => Convert.ToSingle(o));
                }
                catch
                {
                } // Fail silently if the 'offset_x' attribute doesn't exist.
                try
                {
                    offsetY = xmlNode.GetAttrValue("offset_y", o => Convert.ToSingle(o));
                }
                catch
                {
                } // Fail silently if the 'offset_y' attribute doesn't exist.
                // The offsets built here exist only on this side, because Serialize does not send
                // them.
                result = new Reach(value, offsetX, offsetY);
                break;
            case "LevelUp":
                result = new LevelUp();
                break;
            case "Kill":
                result = new Kill(value);
                break;
            case "Build":
                result = new Build(value);
                break;
            case "Research":
                result = new Research(value);
                break;
            case "Craft":
                result = new Craft(value);
                break;
            case "Drop":
                result = new Drop(value);
                break;
            case "CompleteQuest":
                result = new CompleteQuest(value);
                break;
            case "Use":
                result = new Use(value);
                break;
            case "Collect":
                result = new Collect(value);
                break;
            case "Equip":
                result = new Equip(value);
                break;
            case "Roast":
                result = new Roast(value);
                break;
            default:
                // Any unrecognized event name throws instead of returning null, so callers see the
                // failure as an exception.
                throw new Exception(string.Format("QuestEvent '{0}' is not recognized.", xmlNode.Name));
        }
        return result;
    }

    /// <summary>Serializes the quest event to network.</summary>
    public static void Serialize(QuestEvent evt, NetworkWriter writer)
    {
        // Writes a one-byte tag, then the payload string for kinds that have one. Deserialize
        // reads the same shape back and must stay in step with this chain.
        if (evt is QuestEvent.None)
        {
            // None and LevelUp write only the tag, so the reader must not expect a string after
            // them.
            writer.Write((byte)QuestEventType.None);
        }
        else if (evt is QuestEvent.PickUp)
        {
            writer.Write((byte)QuestEventType.Pickup);
            writer.Write((evt as QuestEvent.PickUp).ItemID);
        }
        else if (evt is QuestEvent.Custom)
        {
            writer.Write((byte)QuestEventType.Custom);
            writer.Write((evt as QuestEvent.Custom).Value);
        }
        else if (evt is QuestEvent.Reach)
        {
            writer.Write((byte)QuestEventType.Reach);
            // Only TileID is written. IconOffset is not sent, so the receiving side builds Reach
            // with zero offsets.
            writer.Write((evt as QuestEvent.Reach).TileID);
        }
        else if (evt is QuestEvent.LevelUp)
        {
            writer.Write((byte)QuestEventType.LevelUp);
        }
        else if (evt is QuestEvent.Kill)
        {
            writer.Write((byte)QuestEventType.Kill);
            writer.Write((evt as QuestEvent.Kill).CreatureID);
        }
        else if (evt is QuestEvent.Build)
        {
            writer.Write((byte)QuestEventType.Build);
            writer.Write((evt as QuestEvent.Build).BuildingID);
        }
        else if (evt is QuestEvent.Research)
        {
            writer.Write((byte)QuestEventType.Research);
            writer.Write((evt as QuestEvent.Research).SkillID);
        }
        else if (evt is QuestEvent.Craft)
        {
            writer.Write((byte)QuestEventType.Craft);
            writer.Write((evt as QuestEvent.Craft).RecipeID);
        }
        else if (evt is QuestEvent.Drop)
        {
            writer.Write((byte)QuestEventType.Drop);
            writer.Write((evt as QuestEvent.Drop).ItemID);
        }
        else if (evt is QuestEvent.CompleteQuest)
        {
            writer.Write((byte)QuestEventType.CompleteQuest);
            writer.Write((evt as QuestEvent.CompleteQuest).QuestID);
        }
        else if (evt is QuestEvent.Use)
        {
            writer.Write((byte)QuestEventType.Use);
            writer.Write((evt as QuestEvent.Use).ItemID);
        }
        else if (evt is QuestEvent.Collect)
        {
            writer.Write((byte)QuestEventType.Collect);
            writer.Write((evt as QuestEvent.Collect).ItemID);
        }
        else if (evt is QuestEvent.Equip)
        {
            writer.Write((byte)QuestEventType.Equip);
            writer.Write((evt as QuestEvent.Equip).ItemID);
        }
        else if (evt is QuestEvent.Roast)
        {
            writer.Write((byte)QuestEventType.Roast);
            writer.Write((evt as QuestEvent.Roast).RoastResultID);
        }
        else
        {
            // A QuestEvent subclass not listed above throws here instead of writing a tag the
            // reader cannot decode.
            throw new Exception(string.Format("QuestEvent.{0} -- serialization is not implemented.",
                evt.GetType().Name));
        }
    }

    /// <summary>Deserializes the quest event from network.</summary>
    public static QuestEvent Deserialize(NetworkReader reader)
    {
        QuestEvent result;
        // The byte is cast without a range check. Values outside the enum fall to the default case
        // and throw.
        QuestEventType type = (QuestEventType)reader.ReadByte();
        switch (type)
        {
            case QuestEventType.None:
                result = new QuestEvent.None();
                break;
            case QuestEventType.Pickup:
                result = new QuestEvent.PickUp(reader.ReadString());
                break;
            case QuestEventType.Custom:
                result = new QuestEvent.Custom(reader.ReadString());
                break;
            case QuestEventType.Reach:
                // The offsets take the constructor defaults of 0 and 0, since nothing but TileID
                // was sent.
                result = new QuestEvent.Reach(reader.ReadString());
                break;
            case QuestEventType.LevelUp:
                // No string follows this tag, matching Serialize.
                result = new QuestEvent.LevelUp();
                break;
            case QuestEventType.Kill:
                result = new QuestEvent.Kill(reader.ReadString());
                break;
            case QuestEventType.Build:
                result = new QuestEvent.Build(reader.ReadString());
                break;
            case QuestEventType.Research:
                result = new QuestEvent.Research(reader.ReadString());
                break;
            case QuestEventType.Craft:
                result = new QuestEvent.Craft(reader.ReadString());
                break;
            case QuestEventType.Drop:
                result = new QuestEvent.Drop(reader.ReadString());
                break;
            case QuestEventType.CompleteQuest:
                result = new QuestEvent.CompleteQuest(reader.ReadString());
                break;
            case QuestEventType.Use:
                result = new QuestEvent.Use(reader.ReadString());
                break;
            case QuestEventType.Collect:
                result = new QuestEvent.Collect(reader.ReadString());
                break;
            case QuestEventType.Equip:
                result = new QuestEvent.Equip(reader.ReadString());
                break;
            case QuestEventType.Roast:
                result = new QuestEvent.Roast(reader.ReadString());
                break;
            default:
                throw new Exception("QuestEventType is invalid!");
        }
        return result;
    }

    /// <summary>
    /// Maps older TaskDependency kinds onto these events. Start, MouseAction and QuestEvent all
    /// become Custom, and CompleteTask becomes CompleteQuest, so those older distinctions cannot be
    /// told apart afterwards.
    /// </summary>
    public static QuestEvent Legacy(TaskDependency.DependencyType type, string value)
    {
        switch (type)
        {
            case TaskDependency.DependencyType.NONE:
                return new QuestEvent.None();
            case TaskDependency.DependencyType.PickUp:
                return new QuestEvent.PickUp(value);
            case TaskDependency.DependencyType.LevelUp:
                return new QuestEvent.LevelUp();
            case TaskDependency.DependencyType.Kill:
                return new QuestEvent.Kill(value);
            case TaskDependency.DependencyType.Build:
                return new QuestEvent.Build(value);
            case TaskDependency.DependencyType.Research:
                return new QuestEvent.Research(value);
            case TaskDependency.DependencyType.Craft:
                return new QuestEvent.Craft(value);
            case TaskDependency.DependencyType.Drop:
                return new QuestEvent.Drop(value);
            case TaskDependency.DependencyType.CompleteTask:
                return new QuestEvent.CompleteQuest(value);
            case TaskDependency.DependencyType.Start:
                // A Start dependency turns into a Custom event with the same value, so it matches
                // any Custom event with that string.
                return new QuestEvent.Custom(value);
            case TaskDependency.DependencyType.Reached:
                // The older form has no offsets, so the Reach event is built with zero offsets.
                return new QuestEvent.Reach(value);
            case TaskDependency.DependencyType.Use:
                return new QuestEvent.Use(value);
            case TaskDependency.DependencyType.Collect:
                return new QuestEvent.Collect(value);
            case TaskDependency.DependencyType.MouseAction:
                return new QuestEvent.Custom(value);
            case TaskDependency.DependencyType.QuestEvent:
                return new QuestEvent.Custom(value);
            case TaskDependency.DependencyType.Equip:
                return new QuestEvent.Equip(value);
            case TaskDependency.DependencyType.Roast:
                return new QuestEvent.Roast(value);
            case TaskDependency.DependencyType.BringRandom:
                // BringRandom has no equivalent event and throws NotSupportedException.
                throw new NotSupportedException();
        }
        // Reached only for DependencyType values not listed in the switch.
        throw new ArgumentException("Invalid DependencyType.");
    }
}
