/*
 * Five directions: four fixed ones in clockwise order from Up, plus Random at value 4.
 */
using System;

public enum Direction
{
	Up,
	Right,
	Down,
	Left,
	Random
}
