/*
 * Trains a zstd dictionary from sample buffers. It concatenates the samples into one buffer with
 * their lengths, has ZDICT fill a buffer of dictCapacity bytes (110 KiB, 112640 bytes, by
 * default), and trims it to the size actually produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace ZstdNet
{
    public static class DictBuilder
    {
        public const int DefaultDictCapacity = 110 * 1024;

        public static byte[] TrainFromBuffer(IEnumerable<byte[]> samples, int dictCapacity = DefaultDictCapacity)
        {
            var ms = new MemoryStream();
            // Select is lazy; ToArray forces the writes here, so ms holds every sample before
            // ms.ToArray below.
            var lengths = samples.Select(sample => { ms.Write(sample, 0, sample.Length); return (UIntPtr)sample.Length; }).ToArray();

            var dict = new byte[dictCapacity];
            var resultSize = (int)ExternMethods.ZDICT_trainFromBuffer(dict, (UIntPtr)dictCapacity, ms.ToArray(), lengths, (uint)lengths.Length).EnsureZdictSuccess();
            if (dictCapacity != resultSize)
            {
                Array.Resize(ref dict, resultSize);
            }

            return dict;
        }
    }
}
