using System;

/// <summary>
/// A flags enum with bits 1 and 2. Zero means no holiday and has no named member.
/// </summary>
[Flags]
public enum Holiday
{
	Halloween = 1,
	Christmas = 2
}
