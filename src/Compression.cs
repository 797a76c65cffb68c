/*
 * Wraps one Zstandard compressor and decompressor, created in Awake and optionally primed with a
 * dictionary asset, and exposes them through the static Instance. Init must supply DebugSettings
 * before any Compress call, because every compression reads it to decide whether to add to the
 * running size totals.
 */
using System;
using UnityEngine;
using ZstdNet;

public class Compression : MonoBehaviour
{
	public static Compression Instance { get; private set; }

	public bool Enabled => m_Enabled;

	private void Awake()
	{
		Instance = this;
		if (m_Dictionary != null)
		{
			// Level 3 is set only on the dictionary path, and data compressed with the dictionary
			// must be decompressed with the same bytes.
			m_Compressor = new Compressor(new CompressionOptions(m_Dictionary.bytes, 3));
			m_Decompressor = new Decompressor(new DecompressionOptions(m_Dictionary.bytes));
		}
		else
		{
			m_Compressor = new Compressor();
			m_Decompressor = new Decompressor();
		}
	}

	private void TryCollectStats(int compressedSize, int uncompressedSize)
	{
		// Only data that actually shrank is counted: 100 bytes compressed to 40 adds 40 and 100,
		// while 100 to 120 adds nothing.
		if (m_DebugSettings.CollectCompressionStats && compressedSize < uncompressedSize)
		{
			m_CompressedBytes += compressedSize;
			m_UncompressedBytes += uncompressedSize;
		}
	}

	public void Init(DebugSettings debugSettings)
	{
		m_DebugSettings = debugSettings;
	}

	public byte[] Compress(byte[] src, int size, int offset = 0)
	{
		byte[] array = m_Compressor.Wrap(new ArraySegment<byte>(src, offset, size));
		TryCollectStats(array.Length, size);
		return array;
	}

	public int Compress(byte[] src, byte[] dst, int count, int offset = 0)
	{
		// Writes starting at index 0 of dst and returns the compressed length.
		int num = m_Compressor.Wrap(new ArraySegment<byte>(src, offset, count), dst, 0);
		TryCollectStats(num, count);
		return num;
	}

	public byte[] Decompress(byte[] src, int size, int offset = 0)
	{
		return m_Decompressor.Unwrap(new ArraySegment<byte>(src, offset, size), int.MaxValue);
	}

	public void DrawStats(GUIStyle guiStyle)
	{
		GUILayout.Label(string.Format("Compression: Average Ratio - {0}", m_UncompressedBytes / m_CompressedBytes), guiStyle);
	}

	[SerializeField]
	private TextAsset m_Dictionary;

	private DebugSettings m_DebugSettings;

	private Compressor m_Compressor;

	private Decompressor m_Decompressor;

	[SerializeField]
	private bool m_Enabled = true;

	private int m_CompressedBytes;

	private int m_UncompressedBytes;
}
