/*
 * Converts hex text: strips a prefix, parses an int, or turns pairs of digits into bytes.
 */
using System;

namespace PelteRex.CommonResources
{
    public static class StringHexExtensionMethods
    {
        public static string RemoveHexPrefix(this string hexString)
        {
            if (!string.IsNullOrEmpty(hexString))
            {
                // Only the lowercase "0x" prefix is removed, so "0X1F" is returned unchanged.
                if (hexString.StartsWith("0x"))
                {
                    hexString = hexString.Remove(0, //start index
                        "0x".Length);               //count
                }
            }
            return hexString;   // return changed string        
        }

        public static int ToHex(this string hexString)
        {
            // For example, "FF" gives 255.
            return Convert.ToInt32(hexString, 16);
        }

        public static byte[] ByteFromStringHex(this string hexString)
        {
            var numberChars = hexString.Length;
            // Needs an even length, because an odd length makes the last Substring throw. For
            // example, "0A1B" gives {10, 27}.
            byte[] bytes = new byte[numberChars / 2];
            for (var i = 0; i < numberChars; i += 2) bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            return bytes;
        }
    }
}
