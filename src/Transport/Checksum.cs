/*
 * Computes MD5 digests of byte arrays with one shared hasher, formats them as dash-separated hex
 * pairs through BitConverter, and compares two digests byte by byte, returning false at once when
 * their lengths differ.
 */
using System;
using System.Security.Cryptography;

namespace Transport
{
	public static class Checksum
	{
		private static readonly HashAlgorithm Hasher = MD5.Create();

		public static byte[] Compute(byte[] data)
		{
			return Hasher.ComputeHash(data);
		}

		public static string ToString(byte[] checksum)
		{
			return BitConverter.ToString(checksum);
		}

		public static string ComputeAsString(byte[] data)
		{
			return ToString(Compute(data));
		}

		public static bool Equals(byte[] a, byte[] b)
		{
			if (a.Length != b.Length)
				return false;

			for (int i = 0; i < a.Length; i++)
				if (a[i] != b[i])
					return false;

			return true;
		}
	}
}
