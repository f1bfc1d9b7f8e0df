/*
 * Computes a CRC-32 checksum over the characters of a string, building its lookup table on the
 * first call, and returns the current culture's short date and long time patterns in upper case.
 * The culture is captured once, when the class is first used.
 */
using System;

namespace common3
{
	// CRC32 calculation
    public class C3Globals
    {
        private static System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;

        private static bool inited = false;
        /// <summary>
        /// The table is filled on the first call to TextCRC32; the lookup masks its index with
        /// 0xFF, so only the first 256 entries are read.
        /// </summary>
        private static UInt32[] Crc32Tab = new UInt32[1024];
        /// <summary>
        /// Uses the reflected polynomial 0xEDB88320 with the register starting at all ones and the
        /// result inverted, so an empty string gives ~0xFFFFFFFF = 0.
        /// </summary>
        public static UInt32 TextCRC32(string str)
        {
            UInt32 a, temp1;
            UInt32 temp2 = 0;
            UInt32 crc1 = 0;
            int i = 0;
            int len = str.Length;

            if (!inited)
            {
                Crc32Tab = new UInt32[1024];
                for (i = 0; i < 256; i++)
                {
                    crc1 = (UInt32)i;
                    for (temp2 = 8; temp2 > 0; temp2--)
                    {
                        if ((crc1 & 1) != 0)
                            crc1 = (crc1 >> 1) ^ 0xEDB88320;
                        else
                            crc1 >>= 1;
                    }
                    Crc32Tab[i] = crc1;
                }
                inited = true;
            }

            a = 0xFFFFFFFF; // Initialize CRC
            for (i = 0; i < len; i++)
            {
                // Only the low byte of each char enters the checksum, so characters that differ
                // only above 0xFF give the same result.
                temp1 = (byte)str[i];
                a = Crc32Tab[((byte)a ^ temp1) & 0xFF] ^ (a >> 8 & 0xFFFFFF);
            }
            return ~a;
        }

        public static string LocalDateFormat()
        {
            return ci.DateTimeFormat.ShortDatePattern.ToUpper();
        }
        public static string LocalTimeFormat()
        {
            // Forces a two-digit hour: "h:mm:ss tt" becomes "H:MM:SS TT" after ToUpper, then
            // "HH:MM:SS TT"; an existing "HH" is first folded to "H" so it does not become "HHHH".
            return ci.DateTimeFormat.LongTimePattern.ToUpper().Replace("HH", "H").Replace("H", "HH");
        }
    }
}
