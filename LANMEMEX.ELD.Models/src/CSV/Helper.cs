/*
 * Extension helpers used by the line classes. They compute checksum values for characters, strings
 * and string arrays, rotate bits within whole bytes or within each byte of a 16-bit value, format
 * fixed-width uppercase hex, and convert times to seconds. The checksum overloads build on each
 * other, from char up to string[].
 */
using LANMEMEX.ELD.Models.CSV;
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANMEMEX.ELD.Models.CSV
{
    public static class Helper
    {
        private const int ASCII_OFFSET = 48;

        /// <summary>
        /// Digits 1 to 9 map to their own value and letters map to their character code minus 48,
        /// so '5' is 5, 'A' is 17 and 'a' is 49; '0', spaces and punctuation count as 0.
        /// </summary>
        public static int ToChecksumValue(this char x)
        {
            if (x >= '1' && x <= '9' || x >= 'a' && x <= 'z' || x >= 'A' && x <= 'Z')
                return Convert.ToInt32(x) - ASCII_OFFSET;
            else
                return 0;
        }

        public static int ToChecksumValue(this string val)
        {
            return val.ToArray().Select(x => x.ToChecksumValue()).Sum();
        }

        public static int ToChecksumValue(this string[] vals)
        {
            return vals.Select(x => x.ToChecksumValue()).Sum();
        }

        /// <summary>
        /// Sums byte values as an int, so the total is not cut to a byte.
        /// </summary>
        public static int Sum(this IEnumerable<byte> vals)
        {
            return vals.Select(x => (int)x).Sum();
        }

        /// <summary>
        /// Circular left rotation within eight bits, so 0x81 rotated by 1 gives 0x03.
        /// </summary>
        public static byte RotateLeft(this byte b, int shift)
        {
            if (shift == 0)
                return b;

            return (byte)((b << shift) | (b >> (8 - shift)));
        }

        public static ushort RotateLeft(this ushort b, int shift)
        {
            if (shift == 0)
                return b;

            return (ushort)((b << shift) | (b >> (16 - shift)));
        }

        /// <summary>
        /// Rotates the high and low bytes separately, so no bit crosses between them: 0x8001 by 1
        /// turns 0x80 into 0x01 and 0x01 into 0x02, giving 0x0102.
        /// </summary>
        public static ushort RotateBytesLeft(this ushort b, int shift)
        {
            if (shift == 0)
                return b;

            var high = (byte)(b >> 8);
            var low = (byte)(b & 0xFF);

            high = high.RotateLeft(shift);
            low = low.RotateLeft(shift);

            return (ushort)((high << 8) | (low));
        }

        public static short RotateBytesLeft(this short b, int shift)
        {
            if (shift == 0)
                return b;

            var high = (byte)(b >> 8);
            var low = (byte)(b & 0xFF);

            high = high.RotateLeft(shift);
            low = low.RotateLeft(shift);

            return (short)((high << 8) | (low));
        }

        /// <summary>
        /// Uppercase hex left-padded with zeros, so 10 becomes 0A.
        /// </summary>
        public static string ToHex(this byte b)
        {
            return b.ToString("X").PadLeft(2, '0');
        }

        public static string ToHex(this short b)
        {
            return b.ToString("X").PadLeft(4, '0');
        }

        public static string ToHex(this ushort b)
        {
            return b.ToString("X").PadLeft(4, '0');
        }
        
        /// <summary>
        /// Seconds since the Unix epoch, measured on the value as given without converting its
        /// Kind, and rounded by Convert.ToInt32.
        /// </summary>
        public static int ToUnixTimestamp(this DateTime dt)
        {
            return Convert.ToInt32(dt.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }

        /// <summary>
        /// Gets the timecode of the event
        /// </summary>
        public static int SecondsSinceMidnight(this DateTime dt)
        {
            // Rounded seconds past the value's own midnight, so 13:05:30 gives 46800 + 300 + 30 =
            // 47130.
            return Convert.ToInt32((dt - dt.Date).TotalSeconds);
        }
    }
}
