/*
 * Converts a Direction to quarter-turn angles and rotations, and resolves Direction.Random to a
 * concrete value. ToAngle multiplies the enum's integer value by 90, so both rotation helpers
 * follow the enum's declared order.
 */
using System;
using UnityEngine;

public static class DirectionExtensions
{
    public static Quaternion ToWorldRotation(this Direction direction)
    {
        return Quaternion.Euler(Vector3.up * direction.ToAngle());
    }

    public static Quaternion ToUIRotation(this Direction direction)
    {
        return Quaternion.Euler(0, 0, -direction.ToAngle());
    }

    public static float ToAngle(this Direction direction)
    {
        return (int) direction * 90f;
    }

    public static Direction GenerateIfRandom(this Direction direction)
    {
        return direction.GenerateIfRandom(new System.Random());
    }

    public static Direction GenerateIfRandom(this Direction direction, System.Random random)
    {
        // Next(4) gives 0 to 3, cast straight to Direction.
        return direction != Direction.Random ? direction : (Direction)random.Next(4);
    }
}
