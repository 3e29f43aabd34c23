/*
 * Builds byte arrays of a requested size by repeating the ASCII bytes of the DummyData resource
 * string, cutting the last copy short to fit. Size can be given in kilobytes (times 1024) or in
 * bytes. Each call encodes the resource again.
 */
using System;
using Brimerel.IXVERIO.Infrastructure.Core.Properties;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public class DataGenerator
    {
        public static byte[] ConvertDummyDataToByteArray()
        {
            return System.Text.Encoding.ASCII.GetBytes(Resources.DummyData);
        }

        public static byte[] GenerateBinaryData(uint sizeInKb)
        {
            return GenerateBinaryData((long)GetSizeInBytes(sizeInKb));
        }

        /// <summary>
        ///     Generate data with the same size in Bytes.
        /// </summary>
        /// <param name="sizeInBytes"></param>
        /// <returns></returns>
        public static byte[] GenerateBytes(uint sizeInBytes)
        {
            return GenerateBinaryData((long)sizeInBytes);
        }

        public static byte[] GenerateBinaryData(long sizeInBytes)
        {
            var dummyData = ConvertDummyDataToByteArray();
            var dummyDataLength = dummyData.Length;

            var binaryData = new byte[sizeInBytes];

            // When the request fits in one copy of the pattern, only its first sizeInBytes bytes
            // are used, so 0 gives an empty array.
            if (sizeInBytes <= dummyDataLength)
            {
                Array.Copy(dummyData, binaryData, sizeInBytes);
                return binaryData;
            }

            // copy dummyData to the start of binaryData
            Array.Copy(dummyData, binaryData, dummyDataLength);

            // calculate how many times we need copy again to binaryData array
            var leftCount = sizeInBytes % dummyDataLength;

            // With a 100-byte pattern and 250 bytes requested, one copy is already at the start
            // and leftCount is 50. copyTimes is 250 / 100 − 1 = 1, giving one more full copy at
            // offset 100, then 50 bytes at offset 200.
            var copyTimes = (sizeInBytes / dummyDataLength) - 1;

            var copyTo = dummyDataLength;

            for (var i = 0; i < copyTimes; i++)
            {
                Array.Copy(dummyData, 0, binaryData, copyTo, dummyDataLength);

                copyTo += dummyDataLength;
            }

            Array.Copy(dummyData, 0, binaryData, copyTo, leftCount);

            return binaryData;
        }

        public static int GetDummyDataSizeInBytes()
        {
            return ConvertDummyDataToByteArray().Length;
        }

        public static uint GetSizeInBytes(uint sizeInKb)
        {
            // For example, 4 KB gives 4096 bytes.
            return sizeInKb * 1024;
        }
    }
}
