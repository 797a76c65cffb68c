/// <summary>
/// Names three detection kinds, Vision, Smell and Touch, with implicit values 0 to 2.
/// </summary>
public enum AIDetectionType
{
	Vision,
	Smell,
	Touch
}
