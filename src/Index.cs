/*
 * Grid coordinate held in two signed bytes, with its own equality, a compact ushort code, network
 * serialization and tile-area queries. Conversions from int saturate at the sbyte limits instead
 * of wrapping, and the area queries keep only cells that pass IsValid.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public struct Index
{
    public readonly static Index Invalid = new Index(sbyte.MaxValue, sbyte.MaxValue);
    public readonly static IEqualityComparer<Index> Comparer = new IndexComparer();
    
    public sbyte x;
    public sbyte y;

    public void Serialize(Transport.NetworkWriter writer)
    {
        writer.Write(x);
        writer.Write(y);
    }
    
    public static Index Deserialize(Transport.NetworkReader reader)
    {
        return new Index
        {
            x = reader.ReadSByte(),
            y = reader.ReadSByte()
        };
    }

    /// <summary>
    /// Each coordinate saturates: new Index(200, -300) becomes (127, -128).
    /// </summary>
    public Index(int i, int j)
    {
        x = BoundConvert(i);
        y = BoundConvert(j);
    }

    /// <summary>
    /// x fills the low byte and y the high byte, each as its raw two's-complement bits: (-1, 2)
    /// gives 0xFF | 0x200 = 767.
    /// </summary>
    public ushort ToCode()
    {
        return (ushort) ((byte) x | (byte) y << 8);
    }

    /// <summary>
    /// Inverse of ToCode: 767 splits into low byte 255, read back as -1, and high byte 2.
    /// </summary>
    public static Index FromCode(ushort code)
    {
        return new Index((sbyte) (code & 0xFF), (sbyte) (code >> 8));
    }

    public Index(sbyte i, sbyte j)
    {
        x = i;
        y = j;
    }

    public Index(Index index)
    {
        x = index.x;
        y = index.y;
    }

    public override int GetHashCode()
    {
        return x.GetHashCode() ^ y.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return obj is Index && this == (Index) obj;
    }

    public static bool operator ==(Index a, Index b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Index a, Index b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Sums are computed as int and clamped by the int constructor: (100, 0) + (100, 0) gives (127,
    /// 0), not a wrapped negative.
    /// </summary>
    public static Index operator +(Index a, Index b)
    {
        return new Index(a.x + b.x, a.y + b.y);
    }

    public static Index operator -(Index a, Index b)
    {
        return new Index(a.x - b.x, a.y - b.y);
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", x, y);
    }

    /// <summary>
    /// Convert.ToSByte throws outside -128..127; the catch clamps to the nearer limit.
    /// </summary>
    public static sbyte BoundConvert(int num)
    {
        try
        {
            return Convert.ToSByte(num);
        }
        catch (OverflowException)
        {
            return num > 0 ? sbyte.MaxValue : sbyte.MinValue;
        }
    }

    /// <summary>
    /// The playable grid is 57 by 40: x in 0..56, y in 0..39.
    /// </summary>
    public bool IsValid => x < 57 && y < 40 && x >= 0 && y >= 0;

    public int Distance(Index other)
    {
        return Mathf.RoundToInt(Mathf.Sqrt((other.x - x) * (other.x - x) + (other.y - y) * (other.y - y)));
    }

    /// <summary>
    /// Compares squared distances to skip the root; the bound is strict, so a cell exactly r away
    /// is out.
    /// </summary>
    public bool InRange(int i, int j, int r)
    {
        return (i - x) * (i - x) + (j - y) * (j - y) < r * r;
    }

    /// <summary>
    /// Rotates the offset by the direction's yaw about the Y axis, mapping x to world x and y to
    /// world z, then rounds back to whole tiles. At 90° an offset of (1, 0) becomes (0, -1).
    /// </summary>
    public Index Offset(Index offset, Direction direction = Direction.Up)
    {
        var angle = direction.ToAngle();

        var angles2D = Quaternion.Euler(0, angle, 0) * new Vector3(offset.x, 0, offset.y);
        return new Index(x + Mathf.RoundToInt(angles2D.x), y + Mathf.RoundToInt(angles2D.z));
    }

    /// <summary>
    /// Walks outward in a square spiral with legs of 1, 1, 2, 2, 3, 3 and so on. From (5, 5) it
    /// yields (5, 5), (6, 5), (6, 6), (5, 6), (4, 6), (4, 5), (4, 4). The first cell off the grid
    /// ends the whole sequence.
    /// </summary>
    public IEnumerable<Index> Spiral()
    {
        var current = new Index(this);
        yield return current;

        sbyte side = 1;
        while (true)
        {
            foreach (var index in current.Line(side, Direction.Right))
            {
                if (!index.IsValid)
                    yield break;

                yield return index;
            }

            current.x += side;

            foreach (var index in current.Line(side, Direction.Up))
            {
                if (!index.IsValid)
                    yield break;

                yield return index;
            }

            current.y += side;

            side++;

            foreach (var index in current.Line(side, Direction.Left))
            {
                if (!index.IsValid)
                    yield break;

                yield return index;
            }

            current.x -= side;

            foreach (var index in current.Line(side, Direction.Down))
            {
                if (!index.IsValid)
                    yield break;

                yield return index;
            }

            current.y -= side;
            side++;
        }
    }

    public IEnumerable<Index> Line(sbyte delta, Direction direction)
    {
        // Random is resolved once here, so every step of the line goes the same way.
        direction = direction.GenerateIfRandom();

        // Yields the delta cells after this one; a delta of zero or less yields nothing.
        for (sbyte i = 1; i <= delta; i++)
        {
            Index result;
            switch (direction)
            {
                case Direction.Down:
                    result = new Index(x, y - i);
                    break;
                case Direction.Left:
                    result = new Index(x - i, y);
                    break;
                case Direction.Right:
                    result = new Index(x + i, y);
                    break;
                case Direction.Up:
                    result = new Index(x, y + i);
                    break;
                default:
                    continue;
            }

            yield return result;
        }
    }

    public IEnumerable<Index> Line(int delta, Direction direction)
    {
        return Line(BoundConvert(delta), direction);
    }

    public static IEnumerable<Index> InRange(Index center, float distance)
    {
        // Scans the square of r tiles around center, where r is distance divided by the tile size,
        // rounded up.
        var r = Mathf.CeilToInt(distance / TileTemplate.size);

        for (var x = center.x - r; x <= center.x + r; x++)
        {
            for (var y = center.y - r; y <= center.y + r; y++)
            {
                var index = new Index(x, y);
                if (!index.IsValid || index.Distance(center) > distance)
                    continue;

                yield return index;
            }
        }
    }

    public static IEnumerable<Index> InRange(Vector3 position, float distance)
    {
        position.y = 0;
        foreach (var index in InRange(TileTemplate.GetIndex(position), distance))
        {
            if ((TileTemplate.GetPosition(index) - position).sqrMagnitude >= distance * distance)
                continue;

            yield return index;
        }
    }

    private class IndexComparer : IEqualityComparer<Index>
    {
        public bool Equals(Index x, Index y)
        {
            return x == y;
        }

        public int GetHashCode(Index obj)
        {
            return obj.ToCode();
        }
    }
}
