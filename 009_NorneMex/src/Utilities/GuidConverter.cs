/*
 * Converts a Guid to and from an array of sixteen ints, one per byte in Guid.ToByteArray order.
 */
using System;
using System.Collections.Generic;

namespace NorneMex.Utilities
{
    public static class GuidConverter
    {
        public static int[] GuidToIntArray(Guid guid)
        {
            List<int> array = new List<int>();
            foreach (byte b in guid.ToByteArray())
            {
                array.Add(b);
            }

            return array.ToArray();
        }

        public static Guid? GuidFromIntArray(int[] array)
        {
            List<byte> byteArr = new List<byte>();

            foreach (var item in array)
            {
                // The cast keeps only the low 8 bits, so 256 becomes 0 and -1 becomes 255.
                byteArr.Add((byte)item);
            }

            // Any length other than 16 yields null rather than an exception.
            if (byteArr.Count != 16)
            {
                return null;
            }

            return new Guid(byteArr.ToArray());
        }
    }
}
