/*
 * Teleport parts Crystal, Generators and Electronics, numbered 0 to 2.
 */
using System;

[Serializable]
public enum TeleportPart
{
	Crystal,
	Generators,
	Electronics
}
