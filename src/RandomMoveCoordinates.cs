/// <summary>
/// Axes used for random motion: None, one of three planes, or all three.
/// </summary>
public enum RandomMoveCoordinates
{
	None,
	XY,
	XZ,
	YZ,
	XYZ
}
