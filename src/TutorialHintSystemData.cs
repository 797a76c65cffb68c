/*
 * Replicated tutorial progress: the completed and active step ids plus started and finished flags.
 * Serialize writes each list as an Int32 count followed by its strings, then the two flags, and
 * Deserialize must read them in that same order.
 */
using KeyValueStorage;
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;

public class TutorialHintSystemData : NetData
{
  public List<string> CompletedSteps = new List<string>();
  public List<string> ActiveSteps = new List<string>();
  public bool TutorialStarted;
  public bool TutorialFinished;

  public override NetDataType DataType
  {
    get
    {
      return NetDataType.TutorialHintSystem;
    }
  }

  public override void Serialize(NetworkWriter writer)
  {
    writer.Write(this.CompletedSteps.Count);
    foreach (string completedStep in this.CompletedSteps)
      writer.Write(completedStep);
    writer.Write(this.ActiveSteps.Count);
    foreach (string activeStep in this.ActiveSteps)
      writer.Write(activeStep);
    writer.Write(this.TutorialStarted);
    writer.Write(this.TutorialFinished);
  }

  public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
  {
    // Clearing first makes a deserialize replace the lists rather than append to them.
    this.CompletedSteps.Clear();
    this.ActiveSteps.Clear();
    // The count is read first, then Select reads that many strings lazily as the foreach consumes
    // them; a count of 0 reads no strings.
    foreach (string str in (Enumerable.Range(0, reader.ReadInt32())).Select<int, string>(_ => reader.ReadString()))
      this.CompletedSteps.Add(str);
    foreach (string str in (Enumerable.Range(0, reader.ReadInt32())).Select<int, string>(_ => reader.ReadString()))
      this.ActiveSteps.Add(str);
    this.TutorialStarted = reader.ReadBoolean();
    this.TutorialFinished = reader.ReadBoolean();
  }
}
