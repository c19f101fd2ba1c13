/*
 * String helpers that join arrays (null counts as empty), map null to empty, strip one pair of
 * surrounding double quotes, and convert between bytes and Base64 or hexadecimal text, including a
 * round trip of Guid values through hex.
 */
using System;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// String helpers: joining, quotes, Base64 and hexadecimal.
    /// </summary>
    public static class StringUtils
    {
        public static string Concat(string[] values, string separator)
        {
            return string.Join(separator, values ?? new string[0]);
        }

        public static string NullToEmpty(string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// Removes the double quotes that surround a value.
        /// </summary>
        public static string RemoveQuotes(string value)
        {
            // The length check keeps a lone quote unchanged; "\"abc\"" gives abc, and "\"\"" gives
            // an empty string.
            if (value != null && value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
            {
                return value.Substring(1, value.Length - 2);
            }

            return value;
        }

        public static byte[] DecodeBase64(this string value)
        {
            return Convert.FromBase64String(value);
        }

        public static string EncodeBase64(this byte[] value)
        {
            return Convert.ToBase64String(value);
        }

        public static string ToHexString(this Guid value)
        {
            var sb = new StringBuilder();
            // ToByteArray stores the first three Guid groups little-endian, so this text is not
            // the dashed form with the dashes removed; those groups appear byte-reversed.
            foreach (var b in value.ToByteArray())
            {
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }

        public static byte[] HexStringToByteArray(this string value)
        {
            // Integer division drops an odd last character, so "0A1" gives one byte, 0x0A; each
            // pair is read in base 16, and a pair that is not hexadecimal throws FormatException.
            var bytes = new byte[value.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        public static Guid FromHexString(this string value)
        {
            // The Guid constructor needs exactly 16 bytes (32 hex characters), otherwise it throws
            // ArgumentException; this reverses ToHexString.
            return new Guid(value.HexStringToByteArray());
        }
    }
}
