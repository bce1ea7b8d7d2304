/*
 * Helpers that convert byte arrays to and from space-separated lowercase hex and ASCII text,
 * compare them and slice them; HexStringToByteArray reads the format ByteArrayToHexString writes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using Belletro.IMUSensorAPI.Infrastructure.Logging;

namespace Belletro.IMUSensorAPI.Infrastructure
{
    public static class Functions
    {        
        public static string ByteArrayToHexString(byte[] ba)
        {
            if (ba.Length == 0)
            {
                return "";
            }

            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                // Each byte becomes two lowercase hex digits and a space, so {0x0A, 0xFF} builds
                // "0a ff " and the trailing space is cut below.
                hex.AppendFormat("{0:x2} ", b);
            }

            int i = hex.Length;
            hex.Remove(i - 1, 1);

            return hex.ToString();
        }

        public static string ByteByteArrayToHexStringPartial(byte[] ba, int start, int end)
        {
            int len = end - start + 1;

            // The range is inclusive; if start or end reaches the last index, or the span exceeds
            // the array, the whole array is converted. For length 5, start 1 and end 3 copy 3
            // bytes.
            if ((start >= ba.Length - 1) || (end >= ba.Length - 1) || (len > ba.Length))
            {
                return ByteArrayToHexString(ba);
            }


            var ba2 = new byte[len];
            Array.Copy(ba, start, ba2, 0, len);

            return ByteArrayToHexString(ba2);
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            int len = hex.Length;
            // Expects pairs of hex digits each followed by one separator, as ByteArrayToHexString
            // writes: "0a ff" has length 5, giving (5+2)/3 = 2 bytes read at positions 0 and 3.
            var bytes = new byte[(len + 2) / 3];
            int j = 0;
            for (var i = 0; i < len; i+=3)
            {
                bytes[j] = Convert.ToByte(hex.Substring(i, 2), 16);
                j++;
            }
            return bytes;
        }

        public static byte[] ASCIIStringToByteArray(string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }

        public static string ByteArrayToASCIIString(byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes);
        }

        public static bool CompareByteArrays(byte[] b1, byte[] b2)
        {
            if (b1.Length != b2.Length)
            {
                return false;
            }

            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static byte[] ByteArraySkip(byte[] input, int index)
        {
            if (input.Length < index)
            {
                // An index past the end gives an empty array, as does an index equal to the
                // length, through a zero-length copy.
                return new byte[0];
            }

            var ba = new byte[input.Length - index];
            Array.ConstrainedCopy(input, index, ba, 0, input.Length - index);
            return ba;
        }

        public static byte[] ByteArrayTake(byte[] input, int numOfElements)
        {
            if (input.Length < numOfElements)
            {
                // Asking for more elements than exist returns a copy of the whole array.
                numOfElements = input.Length;
            }

            var ba = new byte[numOfElements];
            Array.ConstrainedCopy(input, 0, ba, 0, numOfElements);
            return ba;
        }
    }
}
