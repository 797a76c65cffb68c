/*
 * Holds an optional zstd decompression dictionary. With a byte array it creates a native DDict and
 * frees it on Dispose or finalization. With null there is no native object, so finalization is
 * suppressed at once.
 */
using System;

namespace ZstdNet
{
    public class DecompressionOptions : IDisposable
    {
        bool disposed;
        public readonly byte[] Dictionary;
        internal readonly IntPtr Ddict;

        public DecompressionOptions(byte[] dict) {
            Dictionary = dict;

            if (dict != null) {
                Ddict = ExternMethods.ZSTD_createDDict(dict, (UIntPtr)dict.Length).EnsureZstdSuccess();
            } else {
                GC.SuppressFinalize(this);
            }
        }

        ~DecompressionOptions() { Dispose(false); }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            if (disposed) {
                return;
            }

            // Ddict stays zero when no dictionary was given, so there is nothing to free.
            if (Ddict != IntPtr.Zero) {
                ExternMethods.ZSTD_freeDDict(Ddict);
            }
            disposed = true;
        }
    }
}
