using System;

/// <summary>
/// A flags enum with bits 1 and 2. None (zero) means no holiday.
/// </summary>
[Flags]
public enum Holiday
{
	None = 0,
	Halloween = 1,
	Christmas = 2
}
