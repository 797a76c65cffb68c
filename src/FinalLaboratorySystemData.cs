/*
 * Network data for the three teleport flags. Serialize and Deserialize use the same fixed order of
 * three booleans, so reordering one side alone would mix the flags up.
 */
using NetObjects;
using Transport;

public class FinalLaboratorySystemData : NetData
{
	public override NetDataType DataType
	{
		get
		{
			return NetDataType.FinalLaboratorySystemData;
		}
	}

	public override void Serialize(NetworkWriter writer)
	{
		writer.Write(this.IsCrystalQualityHigh);
		writer.Write(this.IsGeneratorsCalibrated);
		writer.Write(this.IsElectronicsEnabled);
	}

	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		this.IsCrystalQualityHigh = reader.ReadBoolean();
		this.IsGeneratorsCalibrated = reader.ReadBoolean();
		this.IsElectronicsEnabled = reader.ReadBoolean();
	}

	public bool IsCrystalQualityHigh;
	public bool IsGeneratorsCalibrated;
	public bool IsElectronicsEnabled;
}
