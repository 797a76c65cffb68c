/*
 * An int-backed id made from a string by a polynomial hash. It converts to and from int, and
 * instances are ordered by that int.
 */
namespace KeyValueStorage
{
	public struct HashId : System.IComparable<HashId>
	{
		private readonly int m_HashId;

		private HashId(int hashId)
		{
			m_HashId = hashId;
		}

		public HashId(string id)
		{
			m_HashId = CalculateHash(id);
		}

		private static int CalculateHash(string id)
		{
			int num = 23;
			string text = id;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				// Starts at 23 and multiplies by 31 for each character, wrapping on overflow in
				// the default unchecked context. For example, "A" gives 23*31+65 = 778.
				num = num * 31 + c;
			}
			return num;
		}

		public static implicit operator int(HashId value)
		{
			return value.m_HashId;
		}

		public static implicit operator HashId(int value)
		{
			return new HashId(value);
		}

		public int CompareTo(HashId other)
		{
			return m_HashId.CompareTo(other.m_HashId);
		}

		public override string ToString()
		{
			return m_HashId.ToString();
		}
	}
}
