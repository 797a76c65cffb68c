using System;
using Transport;

namespace KeyValueStorage
{
	/// <summary>
	/// Contains an unsigned integer, and provides methods and properties
	/// for comparing or generating such integers.
	/// </summary>
	public struct UID : IComparable<UID>, IEquatable<UID>
	{
		/// <summary>
		/// The UID instance that has all bits cleared.
		/// </summary>
		public static UID Invalid = 0u;

		/// <summary>
		/// The actual uint.
		/// </summary>
		private readonly uint m_UID;

		/// <summary>
		/// Zero is reserved as the invalid value, so the master's counter starts handing out UIDs
		/// at 1.
		/// </summary>
		public bool IsValid { get { return m_UID != 0; } }

		/// <summary>
		/// Initializes a new instance of the UID class using the specified uint.
		/// </summary>
		/// <param name="uid">The uint to create a UID from.</param>
		public UID(uint uid)
		{
			m_UID = uid;
		}

		/// <summary>
		/// Performs an implicit conversion from UID to System.UInt32.
		/// </summary>
		/// <param name="value">The UID to convert.</param>
		/// <returns>An instance of uint.</returns>
		public static implicit operator uint(UID value)
		{
			return value.m_UID;
		}

		/// <summary>
		/// Performs an implicit conversion from System.Uint32 to UID.
		/// </summary>
		/// <param name="value">An uint to convert.</param>
		/// <returns>An instance of UID.</returns>
		public static implicit operator UID(uint value)
		{
			return new UID(value);
		}

		public override int GetHashCode()
		{
			return m_UID.GetHashCode();
		}

		/// <summary>
		/// Returns the UID that follows the current instance.
		/// </summary>
		/// <returns>An UID that follows the current instance.</returns>
		public UID Next()
		{
			// Wraps to 0, which is Invalid, after uint.MaxValue.
			return new UID(m_UID + 1u);
		}

		/// <summary>
		/// Compares the current instance to another UID, using the
		/// CompareTo method of the wrapped uint.
		/// </summary>
		/// <param name="other">The UID to compare</param>
		/// <returns>The return value of the CompareTo method of the uint</returns>
		public int CompareTo(UID other)
		{
			return m_UID.CompareTo(other.m_UID);
		}

		/// <summary>
		/// Returns a String representation of the wrapped uint using its
		/// ToString method.
		/// </summary>
		/// <returns>The UID, as a string.</returns>
		public override string ToString()
		{
			return m_UID.ToString();
		}

		public bool Equals(UID other)
		{
			return m_UID.Equals(other);
		}
	}
}
