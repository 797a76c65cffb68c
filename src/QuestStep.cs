/*
 * Models quest progress as a tree of steps: Trigger leaves complete when a matching QuestEvent
 * arrives, and composite nodes (sequences, repeats, loops, any/all groups, chosen branches) derive
 * their completion from their children. Events enter through NotifyEvent, which reaches
 * DoNotifyEvent only on an incomplete node. Each node that becomes complete during the call adds
 * its ID to a shared result list, ahead of its descendants' IDs. ForceComplete follows the same
 * pattern to mark subtrees done. Trees round-trip through NetworkWriter/NetworkReader as a type
 * byte followed by each node's own state, and FromXML builds them from XML elements chosen by
 * their type attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Transport;
using UnityEngine;

public abstract class QuestStep
{
    /// <summary>
    /// Serialize writes these as one byte equal to the declaration position, so reordering or
    /// inserting members changes the meaning of stored or transmitted trees.
    /// </summary>
    protected enum QuestStepType
    {
        Sequence,
        SkippableSequence,
        Repeat,
        Forever,
        Trigger,
        Any,
        All
    }
    
    public abstract bool IsCompleted { get; }
    public string ID { get; protected set; }

    protected QuestStep()
    {}

    protected QuestStep(string id)
    {
        ID = id;
    }
    
    /// <summary>
    /// Leaf that completes once an event equal to Event is notified, and stays complete until
    /// Reset.
    /// </summary>
    public class Trigger : QuestStep
    {
        public QuestEvent Event { get; protected set; }
        private bool isCompleted = false;

        public override bool IsCompleted
        {
            get { return isCompleted; }
        }

        /// <summary>
        /// Parameterless constructor used by Deserialize, which then fills ID, Event and the flag
        /// through ReadState.
        /// </summary>
        public Trigger()
        {}

        public Trigger(string id, QuestEvent evt) : base(id)
        {
            Event = evt;
            isCompleted = false;
        }
        
        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
            // Equality is decided by QuestEvent.Equals; a non-matching event leaves the flag
            // unchanged.
            if (Event.Equals(evt))
                isCompleted = true;
        }

        public override void GetSteps(List<QuestStep> xs)
        {
            xs.Add(this);
        }

        public override void GetCurrentSteps(List<QuestStep> xs)
        {
            xs.Add(this);
        }


        /// <summary>
        /// The field order here (ID, flag, event) must match ReadState exactly.
        /// </summary>
        public override void WriteState(NetworkWriter writer)
        {
            WriteID(writer);        
            writer.Write(isCompleted);
            QuestEvent.Serialize(Event, writer);
        }

        public override void ReadState(NetworkReader reader)
        {
            ReadID(reader);
            isCompleted = reader.ReadBoolean();
            Event = QuestEvent.Deserialize(reader);
        }

        protected override void DoForceComplete(List<string> result)
        {
            isCompleted = true;
        }

        public override void Reset()
        {
            isCompleted = false;
        }

        public override int GetHashCode()
        {
            // Combines the node kind with the event, so triggers on the same event hash alike
            // regardless of ID or completion state.
            return 17*QuestStepType.Trigger.GetHashCode() + 31*Event.GetHashCode();
        }
    }

    /// <summary>
    /// Wraps a single child; subclasses decide when the wrapper counts as complete, while these
    /// members forward traversal, reset, force-complete and hashing to the child.
    /// </summary>
    public abstract class Decorator : QuestStep
    {
        public QuestStep Step { get; protected set; }

        protected Decorator()
        {}

        protected Decorator(string id, QuestStep step) : base(id)
        {
            Step = step;
        }
        
        /// <summary>
        /// Adds the wrapper before its child's subtree, giving a pre-order list.
        /// </summary>
        public override void GetSteps(List<QuestStep> xs)
        {
            xs.Add(this);
            Step.GetSteps(xs);
        }

        public override void GetCurrentSteps(List<QuestStep> xs)
        {
            xs.Add(this);
            Step.GetCurrentSteps(xs);
        }

        public override void Reset()
        {
            Step.Reset();
        }


        protected override void DoForceComplete(List<string> result)
        {
            Step.ForceComplete(result);
        }


        public override int GetHashCode()
        {
            return Step.GetHashCode();
        }

        protected void ReadStep(NetworkReader reader)
        {
            Step = Deserialize(reader);
        }

        protected void WriteStep(NetworkWriter writer)
        {
            Serialize(Step, writer);
        }
    }


    /// <summary>
    /// Routes work to one child picked by Choose: completion, events, reset and force-complete
    /// touch only that child, while GetSteps and the hash still cover all children.
    /// </summary>
    public abstract class Selector : QuestStep
    {
        public QuestStep[] Steps { get; protected set; }
        public bool ChooseOnReset { get; protected set; }
        /// <summary>
        /// Index of the chosen child; it must stay within Steps, which ReadSelectorState and
        /// ReadSteps check.
        /// </summary>
        protected int m_CurrendStep;

        public override bool IsCompleted
        {
            get { return Steps[m_CurrendStep].IsCompleted; }
        }

        protected abstract int Choose();

        public Selector()
        {}
        
        public Selector(string id, bool chooseOnReset, QuestStep[] steps) : base(id)
        {
            Steps = steps;
            ChooseOnReset = chooseOnReset;
            // Choose runs after Steps is assigned, so it can inspect the children, but before any
            // derived constructor body runs.
            m_CurrendStep = Choose();
        }

        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
             Steps[m_CurrendStep].NotifyEvent(evt, result);
        }

        public override void Reset()
        {
            // Only the chosen child is reset; with ChooseOnReset a different child may then be
            // picked, and that child's own state is left as it was.
            Steps[m_CurrendStep].Reset();

            if(ChooseOnReset)
                m_CurrendStep = Choose();
        }



        protected override void DoForceComplete(List<string> result)
        {
            Steps[m_CurrendStep].ForceComplete(result);
        }



        public override void GetSteps(List<QuestStep> xs)
        {
            xs.Add(this);

            foreach (QuestStep step in Steps)
                step.GetSteps(xs);
        }

        public override void GetCurrentSteps(List<QuestStep> xs)
        {
             xs.Add(this);

             Steps[m_CurrendStep].GetCurrentSteps(xs);
        }


        public override int GetHashCode()
        {
            int hashCode = 17;

            foreach (QuestStep step in Steps)
                hashCode = 31*hashCode + step.GetHashCode();
            
            return hashCode;
        }

        protected void WriteSelectorState(NetworkWriter writer)
        {
            writer.Write(ChooseOnReset);
            writer.Write(m_CurrendStep);
        }

        protected void ReadSelectorState(NetworkReader reader)
        {
            ChooseOnReset = reader.ReadBoolean();
            m_CurrendStep = reader.ReadInt32();
            // Checks only when Steps is already populated, and ReadSteps checks again, so the
            // cursor is validated whichever of the two reads runs last.
            CheckSelectorCursor();
        }

        private void CheckSelectorCursor()
        {
            if (Steps != null && (m_CurrendStep < 0 || m_CurrendStep >= Steps.Length))
                throw new Exception("Invalid selector step index!");
        }

        protected void WriteSteps(NetworkWriter writer)
        {
            writer.Write(Steps.Length);

            foreach (QuestStep step in Steps)
                Serialize(step, writer);
        }

        protected void ReadSteps(NetworkReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0)
                throw new Exception("Invalid step count!");

            // ToArray enumerates the lazy Select once, so children come off the stream in the
            // order WriteSteps wrote them.
            Steps = Enumerable
                .Range(0,count)
                .Select(_ => Deserialize(reader))
                .ToArray();
            CheckSelectorCursor();
        }
    }


    /// <summary>
    /// Completes children one after another: the cursor points at the first incomplete child and
    /// equals Steps.Length when all are done, so an empty sequence counts as complete from the
    /// start.
    /// </summary>
    public class Sequence : QuestStep
    {
        public QuestStep[] Steps { get; protected set; }
        protected int m_CurrrentStep;

        public override bool IsCompleted
        {
            get { return m_CurrrentStep == Steps.Length; }
        }

        public Sequence()
        {}

        public Sequence(string id, QuestStep[] steps) : base(id)
        {
            Steps = steps;
        }
        /// <summary>
        /// Only the child under the cursor sees the event, and the cursor advances at most one step
        /// per event; NotifyEvent skips this call once the sequence is complete, so the index is in
        /// range here.
        /// </summary>
        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
            Steps[m_CurrrentStep].NotifyEvent(evt, result);

            if (Steps[m_CurrrentStep].IsCompleted)
                ++m_CurrrentStep;
        }

        public override void Reset()
        {
            for (int i = 0; i < Steps.Length; ++i)
                Steps[i].Reset();

            m_CurrrentStep = 0;
        }



        /// <summary>
        /// Forces every child, including ones already done (ForceComplete ignores those), then
        /// parks the cursor at the end.
        /// </summary>
        protected override void DoForceComplete(List<string> result)
        {
            for (int i = 0; i < Steps.Length; ++i)
                Steps[i].ForceComplete(result);

            m_CurrrentStep = Steps.Length;
        }

        public override void GetSteps(List<QuestStep> xs)
        {
            xs.Add(this);

            foreach (QuestStep step in Steps)
                step.GetSteps(xs);
        }

        public override void GetCurrentSteps(List<QuestStep> xs)
        {
             xs.Add(this);
        
             // Visits the finished children plus the active one: with 3 steps and cursor 1 it
             // visits steps 0 and 1; with cursor 3 the bound caps at 2, and with no steps the
             // bound is -1 so nothing is visited.
             for (int i = 0; i <= Mathf.Min(m_CurrrentStep, Steps.Length - 1); ++i)
                 Steps[i].GetCurrentSteps(xs);
        }


        public override int GetHashCode()
        {
            // Covers child hashes in order but not ID or cursor; Any and All inherit this
            // unchanged.
            int hashCode = 17;

            foreach (QuestStep step in Steps)
                hashCode = 31*hashCode + step.GetHashCode();
            
            return hashCode;
        }

        protected void WriteSteps(NetworkWriter writer)
        {
            writer.Write(Steps.Length);

            foreach (QuestStep step in Steps)
                Serialize(step, writer);
        }

        protected void ReadSteps(NetworkReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0)
                throw new Exception("Invalid step count!");

            Steps = Enumerable
                .Range(0,count)
                .Select(_ => Deserialize(reader))
                .ToArray();
        }

        protected void WriteCursor(NetworkWriter writer)
        {
            writer.Write(m_CurrrentStep);
        }

        protected void ReadCursor(NetworkReader reader)
        {
            m_CurrrentStep = reader.ReadInt32();
        }

        /// <summary>
        /// Writes the cursor before the children, and ReadState reads in the same order; the cursor
        /// is validated only once the children are known, allowing 0 to Steps.Length inclusive.
        /// </summary>
        public override void WriteState(NetworkWriter writer)
        {
            WriteID(writer);
            WriteCursor(writer);
            WriteSteps(writer);
        }

        public override void ReadState(NetworkReader reader)
        {
            ReadID(reader);
            ReadCursor(reader);
            ReadSteps(reader);

            if (m_CurrrentStep < 0 || m_CurrrentStep > Steps.Length)
                throw new Exception("Invalid sequence step index!");
        }
    }


    /// <summary>
    /// Requires its child to complete Times times; i counts the remaining completions and the node
    /// is complete when it reaches zero.
    /// </summary>
    public class Repeat : Decorator
    {
        private int i = 0;
        public int Times { get; protected set; }

        public override bool IsCompleted
        {
            get { return i == 0; }
        }

        public Repeat()
        {}

        public Repeat(string id, QuestStep step, int times) : base(id, step)
        {
            Times = times;
            // With times 0 the node is complete at once and NotifyEvent never forwards events; a
            // negative value moves away from zero with each decrement below, so the node never
            // completes.
            i = times;
        }

        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
            Step.NotifyEvent(evt, result);

            // Example with Times 3: i goes 3, 2, 1, 0 over three child completions; the child is
            // reset each time, including the last, so it ends in its reset state.
            if (Step.IsCompleted)
            {
                i--;
                Step.Reset();
            }
        }

        public override void WriteState(NetworkWriter writer)
        {
            WriteID(writer);
            
            writer.Write(i);
            writer.Write(Times);
            WriteStep(writer);
        }

        public override void ReadState(NetworkReader reader)
        {
            ReadID(reader);
            i = reader.ReadInt32();
            Times = reader.ReadInt32();
            ReadStep(reader);
        }


        public override void Reset()
        {
            base.Reset();

            i = Times;
        }


        /// <summary>
        /// Forces the child first, then zeroes the counter; unlike the event path, the child is not
        /// reset afterwards.
        /// </summary>
        protected override void DoForceComplete(List<string> result)
        {
            base.DoForceComplete(result);

            i = 0;
        }

        public override int GetHashCode()
        {
            return Step.GetHashCode() + Times;
        }
    }

    /// <summary>
    /// Re-arms its child whenever it completes and never completes itself, so its own ID never
    /// enters a result list, although the child's ID does each round.
    /// </summary>
    public class Forever : Decorator
    {
        public override bool IsCompleted
        {
            get { return false; }
        }

        public Forever()
        {}

        public Forever(string id, QuestStep step) : base(id, step)
        {}

        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
            Step.NotifyEvent(evt, result);

            if (Step.IsCompleted)
                Step.Reset();
        }


        protected override void DoForceComplete(List<string> result)
        {
            // Sequence, Any, All and decorators force-complete their children, so force-completing
            // such an ancestor of a Forever node reaches this throw.
            throw new Exception("Calling ForceComplete on Forever node is not allowed!");
        }

        public override void WriteState(NetworkWriter writer)
        {
            WriteID(writer);
            WriteStep(writer);
        }

        public override void ReadState(NetworkReader reader)
        {
            ReadID(reader);
            ReadStep(reader);
        }
    }


    /// <summary>
    /// Lets later steps complete ahead of the cursor; completing one skips everything before it.
    /// </summary>
    public class SkippableSequence : Sequence
    {
        public SkippableSequence()
        {}

        public SkippableSequence(string id, QuestStep[] steps) : base(id, steps)
        {}

        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
            int last  = -1;

            // Every step from the cursor on receives the event, and last records the furthest one
            // that is complete afterwards.
            for (int i = m_CurrrentStep; i < Steps.Length; ++i)
            {
                Steps[i].NotifyEvent(evt, result);

                if (Steps[i].IsCompleted)
                    last = i;
            }

            // Example: cursor 0, four steps, event completes step 2: steps 0 and 1 are
            // force-completed, their IDs landing after those from the notifications above, and the
            // cursor moves to 3. If nothing is complete, last stays -1 and the cursor stays put.
            for(int i = m_CurrrentStep; i < last; ++i)
                Steps[i].ForceComplete(result);

            if (last != -1)
                m_CurrrentStep = last + 1;
        }
    }


    /// <summary>
    /// Complete as soon as any child is; LINQ Any makes an empty Any never complete. Every child
    /// receives each event, while reset, force-complete, hashing and serialization come from
    /// Sequence.
    /// </summary>
    public class Any : Sequence
    {
        public Any()
        {}

        public Any(string id, QuestStep[] steps) : base(id, steps)
        {}

        public override bool IsCompleted
        {
            get { return Steps.Any(x => x.IsCompleted); }
        }

        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
            foreach (QuestStep step in Steps)
                step.NotifyEvent(evt, result);
        }

        public override void GetCurrentSteps(List<QuestStep> xs)
        {
            xs.Add(this);

            foreach (QuestStep step in Steps)
                step.GetCurrentSteps(xs);
        }
    }


    /// <summary>
    /// Complete when every child is; LINQ All makes an empty All complete at once. Every child
    /// receives each event regardless of order.
    /// </summary>
    public class All : Sequence
    {
        public All()
        {}

        public All(string id, QuestStep[] steps) : base(id, steps)
        {}

        public override bool IsCompleted
        {
            get { return Steps.All(x => x.IsCompleted); }
        }

        protected override void DoNotifyEvent(QuestEvent evt, List<string> result)
        {
            foreach (QuestStep step in Steps)
                step.NotifyEvent(evt, result);
        }

        public override void GetCurrentSteps(List<QuestStep> xs)
        {
            xs.Add(this);

            int i = 0;

            // Visits the completed prefix plus the first incomplete child: with children done, not
            // done, done, only children 0 and 1 are visited.
            for (; i < Steps.Length && Steps[i].IsCompleted; ++i)
                Steps[i].GetCurrentSteps(xs);

            if (i < Steps.Length)
                Steps[i].GetCurrentSteps(xs);
        }
    }



    /// <summary>
    /// Reads the type byte, builds an empty node of that kind and lets its ReadState consume the
    /// rest, which for composites recurses back here for each child.
    /// </summary>
    public static QuestStep Deserialize(NetworkReader reader)
    {
        QuestStepType type = (QuestStepType)reader.ReadByte();
        QuestStep step = null;

        switch (type)
        {
            case QuestStepType.Sequence:
                step = new Sequence();
                break;

            case QuestStepType.SkippableSequence:
                step = new SkippableSequence();
                break;

            case QuestStepType.Repeat:
                step = new Repeat();
                break;

            case QuestStepType.Forever:
                step = new Forever();
                break;

            case QuestStepType.Trigger:
                step = new Trigger();
                break;

            case QuestStepType.Any:
                step = new Any();
                break;

            case QuestStepType.All:
                step = new All();
                break;

            // A byte outside the enum throws here before any state is read.
            default:
                if (Enum.IsDefined(typeof(QuestStepType), type))
                    throw new NotImplementedException();
                else
                    throw new Exception("Invalid QuestStepType!");
        }
        
        step.ReadState(reader);

        return step;
    }

    public static void Serialize(QuestStep step, NetworkWriter writer)
    {
        QuestStepType type;

        // SkippableSequence, Any and All are also Sequences, so they are tested first; testing
        // Sequence earlier would tag them as plain sequences and Deserialize would rebuild the
        // wrong behavior. Any other subclass throws NotImplementedException.
        if (step is SkippableSequence)
            type = QuestStepType.SkippableSequence;
        else if (step is Any)
            type = QuestStepType.Any;
        else if (step is All)
            type = QuestStepType.All;
        else if (step is Sequence)
            type = QuestStepType.Sequence;
        else if (step is Repeat)
            type = QuestStepType.Repeat;
        else if (step is Forever)
            type = QuestStepType.Forever;
        else if (step is Trigger)
            type = QuestStepType.Trigger;
        else
            throw new NotImplementedException();
        
        writer.Write((byte)type);
        step.WriteState(writer);
    }

    public abstract void WriteState(NetworkWriter writer);
    public abstract void ReadState(NetworkReader reader);
    
    public abstract void GetSteps(List<QuestStep> xs);
    public abstract void GetCurrentSteps(List<QuestStep> xs);
    public abstract void Reset();
    protected abstract void DoNotifyEvent(QuestEvent evt, List<string> result);
    protected abstract void DoForceComplete(List<string> result);

    /// <summary>
    /// Does nothing on an already complete node. The ID is inserted at the count taken before the
    /// call, so it precedes IDs added by children, and only if the node is complete afterwards.
    /// </summary>
    public void ForceComplete(List<string> result)
    {
        if (!IsCompleted)
        {
            int count = result.Count;
            DoForceComplete(result);
            if (IsCompleted)
                result.Insert(count, ID);
        }
    }

    /// <summary>
    /// A complete node ignores events; on completion its ID goes ahead of its descendants' IDs from
    /// this call, so a Sequence whose last Trigger fires yields the sequence ID, then the trigger
    /// ID.
    /// </summary>
    public void NotifyEvent(QuestEvent evt, List<string> result)
    {
        if (!IsCompleted)
        {
            int count = result.Count;
            DoNotifyEvent(evt, result);

            if (IsCompleted)
                result.Insert(count, ID);
        }
    }


    protected void ReadID(NetworkReader reader)
    {
        ID = reader.ReadString();
    }

    protected void WriteID(NetworkWriter writer)
    {
        writer.Write(ID);
    }

    /// <summary>
    /// The child readers are lambdas, so children are parsed only by the branch that needs them.
    /// </summary>
    public static QuestStep FromXML(XmlNode xmlNode)
    {
        // childToSteps keeps only element children, skipping text and comments, while innerAsStep
        // takes the first child node of any kind.
        Func<QuestStep[]> childToSteps   = () => xmlNode.ChildNodes.OfType<XmlElement>().Select(x => FromXML(x)).ToArray();
        Func<QuestStep> innerAsStep      = () => FromXML(xmlNode.FirstChild);
        
        string id    = XMLUtils.GetAttrValue(xmlNode, "id", null, x => x);
        string type  = xmlNode.Attributes["type"].Value;

        switch(type)
        {
            case "Trigger":
                // A Trigger reads its event from the same XML node.
                return new Trigger(id, QuestEvent.FromXML(xmlNode));

            case "Sequence":
                return new Sequence(id, childToSteps());

            case "Repeat":
                // times must parse as an Int32; Int32.Parse throws otherwise.
                return new Repeat(id, innerAsStep(), Int32.Parse(xmlNode.Attributes["times"].Value));

            case "Forever":
                return new Forever(id, innerAsStep());

            case "SkippableSequence":
                return new SkippableSequence(id, childToSteps());
            
            case "Any":
                return new Any(id, childToSteps());

            case "All":
                return new All(id, childToSteps());

            default:
                throw new Exception("Node type is not recognized.");
        }
    }
}
