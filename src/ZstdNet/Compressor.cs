/*
 * Wraps a native zstd compression context. The constructor creates it, and Dispose or the
 * finalizer frees it once. Wrap overloads compress a byte array or segment, either into a new
 * array of exact size or into a caller buffer at an offset. Compression uses the options' level
 * or, when Options.Cdict is set, that prepared dictionary.
 */
using System;

namespace ZstdNet
{
public class Compressor : IDisposable {
    private bool disposed;
    public readonly CompressionOptions Options;
    private readonly IntPtr cctx;

    public Compressor() : this(new CompressionOptions(3)) {}

    public Compressor(CompressionOptions options) {
        Options = options;
        cctx = ExternMethods.ZSTD_createCCtx().EnsureZstdSuccess();
    }

    /// <summary>
    /// If Dispose was never called, the finalizer frees the native context; the disposed flag turns
    /// a second call into a no-op.
    /// </summary>
    ~Compressor() { Dispose(false); }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing) {
        if (disposed) {
            return;
        }

        // Freed whether or not disposing, since the context is unmanaged.
        ExternMethods.ZSTD_freeCCtx(cctx);
        disposed = true;
    }

    public byte[] Wrap(byte[] src) {
        return Wrap(new ArraySegment<byte>(src));
    }

    public byte[] Wrap(ArraySegment<byte> src) {
        // Empty input returns an empty array without calling zstd.
        if (src.Count == 0) {
            return new byte[0];
        }

        // Allocates the worst-case size, then copies to the exact length. For example, a bound of
        // 1100 with 300 bytes produced returns a 300-byte copy.
        int outSize = GetCompressBound(src.Count);
        byte[] dst = new byte[outSize];
        int compressedSize = Wrap(src, dst, 0);
        if (outSize == compressedSize) {
            return dst;
        }

        var outBuffer = new byte[compressedSize];
        Array.Copy(dst, outBuffer, compressedSize);
        return outBuffer;
    }

    /// Gets the maximum byte size data that can be produced from compressing
    /// the given input size. This is only used to preallocate an output buffer.
    public static int GetCompressBound(int size) {
        return (int) ExternMethods.ZSTD_compressBound((UIntPtr) size);
    }

    /// Places the compressed version of `src` into buffer and returns how many bytes were produced
    public int Wrap(byte[] src, byte[] dst, int offset) {
        return Wrap(new ArraySegment<byte>(src), dst, offset);
    }

    /// Places the compressed version of `src` into buffer and returns how many bytes were produced
    public int Wrap(ArraySegment<byte> src, byte[] dst, int offset) {
        // Checked before the empty-input case, so a zero-length dst or an offset equal to
        // dst.Length throws even for empty src.
        if (offset < 0 || offset >= dst.Length) {
            throw new ArgumentOutOfRangeException("offset");
        }

        if (src.Count == 0) {
            return 0;
        }

        // Only the space from offset to the end is offered to zstd. The result is checked by
        // EnsureZstdSuccess after both pointer wrappers are disposed.
        int outputSize = dst.Length - offset;
        UIntPtr result;
        using (var srcPtr = new ArraySegmentPtr(src)) {
            using (var dstPtr = new ArraySegmentPtr(new ArraySegment<byte>(dst, offset, outputSize))) {
                if (Options.Cdict == IntPtr.Zero) {
                    result = ExternMethods.ZSTD_compressCCtx(
                        cctx,
                        dstPtr,
                        (UIntPtr) outputSize,
                        srcPtr,
                        (UIntPtr) src.Count,
                        Options.CompressionLevel);
                }
                else {
                    // With a CDict, zstd uses the level the dictionary was created with, not
                    // Options.CompressionLevel.
                    result = ExternMethods.ZSTD_compress_usingCDict(
                        cctx,
                        dstPtr,
                        (UIntPtr) outputSize,
                        srcPtr,
                        (UIntPtr) src.Count,
                        Options.Cdict);
                }
            }
        }
        result.EnsureZstdSuccess();
        return (int) result;
    }
}
}
