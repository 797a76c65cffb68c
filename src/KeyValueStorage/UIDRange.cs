/*
 * Represents an inclusive run of UIDs from Min to Max, where Min is a valid UID and Max is not
 * below it, and enumerates every UID in the run. ToRanges collapses an ascending UID sequence into
 * the fewest such runs.
 */
using System.Collections.Generic;
using Transport;

namespace KeyValueStorage
{
	public struct UIDRange : IEnumerable<UID>
	{
		public readonly UID Min;
		public readonly UID Max;

		public UIDRange(UID min, UID max)
		{
			// UID zero is invalid; a one-UID range has Min equal to Max.
			if (!min.IsValid) throw new System.ArgumentOutOfRangeException("min");
			if (max < min) throw new System.ArgumentOutOfRangeException("max");

			Min = min;
			Max = max;
		}

		public void Serialize(NetworkWriter writer)
		{
			writer.WritePackedUInt32(Min);
			writer.WritePackedUInt64(Max);
		}

		public static UIDRange Deserialize(NetworkReader reader)
		{
			var min = reader.ReadPackedUInt32();
			var max = reader.ReadPackedUInt32();

			return new UIDRange(min, max);
		}

		public IEnumerator<UID> GetEnumerator()
		{
			for (uint uid = Min; uid <= Max; uid++)
			{
				yield return (UID)uid;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public static IEnumerable<UIDRange> ToRanges(IEnumerable<UID> sortedUids)
		{
			IEnumerator<UID> uidEnumerator = sortedUids.GetEnumerator();
			if (!uidEnumerator.MoveNext())
				yield break;

			UID min, max;
			max = min = uidEnumerator.Current;

			while (uidEnumerator.MoveNext())
			{
				UID uid = uidEnumerator.Current;
				// The check is lazy, so a duplicate or descending UID throws only when enumeration
				// reaches it; e.g. 3, 4, 5, 8 yields 3..5 and then 8..8.
				if (uid <= max)
					throw new System.ArgumentException("uid out of order: max is already " + max + " but got uid " + uid);
				if (uid == max + 1)
				{
					// continue with the current
					max = uid;
				}
				else
				{ // end of this range
					yield return new UIDRange(min, max);

					// next range
					max = min = uid;
				}
			}
			yield return new UIDRange(min, max);
		}
	}
}
