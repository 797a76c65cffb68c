/*
 * Network data for the radio terminal, holding fourteen float timeouts: three introduce, seven
 * first-dialog and four second-dialog values. Serialize writes them after the base data and
 * Deserialize reads them back in the same order, so the two lists must stay in step; a field
 * added, removed or moved on only one side shifts every later value.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

public class GabrielRadioData : NewTerminalData
{
	public float IntroduceTimeout1;
	public float IntroduceTimeout2;
	public float IntroduceTimeout3;
	public float FirstDialogTimeout1;
	public float FirstDialogTimeout2;
	public float FirstDialogTimeout3;
	public float FirstDialogTimeout4;
	public float FirstDialogTimeout5;
	public float FirstDialogTimeout6;
	public float FirstDialogTimeout7;
	public float SecondDialogTimeout1;
	public float SecondDialogTimeout2;
	public float SecondDialogTimeout3;
	public float SecondDialogTimeout4;

	public override NetObjects.NetDataType DataType
	{
		get { return NetObjects.NetDataType.GabrielRadioData; }
	}

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(IntroduceTimeout1);
		writer.Write(IntroduceTimeout2);
		writer.Write(IntroduceTimeout3);
		writer.Write(FirstDialogTimeout1);
		writer.Write(FirstDialogTimeout2);
		writer.Write(FirstDialogTimeout3);
		writer.Write(FirstDialogTimeout4);
		writer.Write(FirstDialogTimeout5);
		writer.Write(FirstDialogTimeout6);
		writer.Write(FirstDialogTimeout7);
		writer.Write(SecondDialogTimeout1);
		writer.Write(SecondDialogTimeout2);
		writer.Write(SecondDialogTimeout3);
		writer.Write(SecondDialogTimeout4);
	}

	/// <summary>
	/// formatVersion goes only to the base; these fields are read unconditionally, each as a single
	/// matching a float written by Serialize.
	/// </summary>
	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		IntroduceTimeout1 = reader.ReadSingle();
		IntroduceTimeout2 = reader.ReadSingle();
		IntroduceTimeout3 = reader.ReadSingle();
		FirstDialogTimeout1 = reader.ReadSingle();
		FirstDialogTimeout2 = reader.ReadSingle();
		FirstDialogTimeout3 = reader.ReadSingle();
		FirstDialogTimeout4 = reader.ReadSingle();
		FirstDialogTimeout5 = reader.ReadSingle();
		FirstDialogTimeout6 = reader.ReadSingle();
		FirstDialogTimeout7 = reader.ReadSingle();
		SecondDialogTimeout1 = reader.ReadSingle();
		SecondDialogTimeout2 = reader.ReadSingle();
		SecondDialogTimeout3 = reader.ReadSingle();
		SecondDialogTimeout4 = reader.ReadSingle();
	}
}
