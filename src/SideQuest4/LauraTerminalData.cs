/*
 * Defines the wire format for Laura dialogue. A message is a string plus a one-byte emotion, and a
 * scheduled message appends a float start. After the base terminal fields, the terminal data
 * writes an optional current message, a turret flag, five monologue timeouts and a list of
 * scheduled messages. Each Deserialize reads in the same order that Serialize writes.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class LauraMessage
    {
        public readonly string Message;
        public readonly LauraEmotion Emotion;

        public LauraMessage(string message, LauraEmotion emotion)
        {
            Message = message;
            Emotion = emotion;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(Message);
            // The emotion is cast to a byte, so its values must fit in 0 to 255 to survive the
            // round trip.
            writer.Write((byte)Emotion);
        }

        public LauraMessage(NetworkReader reader)
        {
            Message = reader.ReadString();
            Emotion = (LauraEmotion) reader.ReadByte();
        }
    }

    public class LauraMessageScheduled : LauraMessage
    {
        public readonly float ScheduledStart;

        public LauraMessageScheduled(float timeoutStart, LauraMessage message)
        : base(message.Message, message.Emotion)
        {
            ScheduledStart = timeoutStart;
        }

        /// <summary>
        /// This hides rather than overrides the base Serialize. Called through a LauraMessage
        /// reference it would write only the base fields, so the list below relies on the static
        /// type being LauraMessageScheduled.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(ScheduledStart);
        }

        public LauraMessageScheduled(NetworkReader reader)
        : base(reader)
        {
            ScheduledStart = reader.ReadSingle();
        }
    }

    public sealed class LauraTerminalData : TerminalData
    {
        public LauraMessage CurrentMessage;
        public bool TurretsEmpty;

        /// <summary>
        /// Each timeout starts at -1 and is synced with the data.
        /// </summary>
        public float FirstMonologStep3Timeout = -1f;
        public float FirstMonologStep6Timeout = -1f;
        public float FirstMonologStep7Timeout = -1f;
        public float FirstMonologStep8Timeout = -1f;
        public float FirstMonologStep9Timeout = -1f;

        public List<LauraMessageScheduled> ScheduledMessages = new List<LauraMessageScheduled>();

        public override NetDataType DataType
        {
            get { return NetDataType.LauraTerminal; }
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // A presence flag precedes the optional message so the reader knows whether to
            // construct one.
            writer.Write(CurrentMessage != null);
            if (CurrentMessage != null)
            {
                CurrentMessage.Serialize(writer);
            }
            writer.Write(TurretsEmpty);
            writer.Write(FirstMonologStep3Timeout);
            writer.Write(FirstMonologStep6Timeout);
            writer.Write(FirstMonologStep7Timeout);
            writer.Write(FirstMonologStep8Timeout);
            writer.Write(FirstMonologStep9Timeout);
            SerializeList(writer, ScheduledMessages, (w, i) => i.Serialize(w));
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            // When the flag is false, CurrentMessage is not assigned and keeps whatever value the
            // object already held.
            if (reader.ReadBoolean())
            {
                CurrentMessage = new LauraMessage(reader);
            }
            TurretsEmpty = reader.ReadBoolean();
            FirstMonologStep3Timeout = reader.ReadSingle();
            FirstMonologStep6Timeout = reader.ReadSingle();
            FirstMonologStep7Timeout = reader.ReadSingle();
            FirstMonologStep8Timeout = reader.ReadSingle();
            FirstMonologStep9Timeout = reader.ReadSingle();
            // The list is rebuilt from the stream, replacing existing entries rather than merging
            // with them.
            ScheduledMessages = DeserializeList(reader, r => new LauraMessageScheduled(r)).ToList();
        }
    }
}
