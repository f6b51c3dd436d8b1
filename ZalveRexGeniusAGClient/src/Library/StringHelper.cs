using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace ZalveRex.Genius.Library
{
    /// <summary>
    /// Text helpers for the space-delimited key=value protocol.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Makes a value safe to travel as one token: null gives "", whitespace becomes '_', and
        /// '=', '|' and control characters are dropped.
        /// </summary>
        public static string Sanitize(this string s)
        {
            if (s == null) return "";

            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (char.IsWhiteSpace(c))
                    sb.Append('_');
                else if (c != '=' && c != '|' && !char.IsControl(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits "key=value key=value" into its pairs. A token that is not one key=value pair is
        /// skipped with a Debug line naming the caller, e.g. "Port::StatusUpdate".
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> KeyValuePairs(string s, string caller)
        {
            foreach (string token in s.Split(' '))
            {
                string[] pair = token.Split('=');
                if (pair.Length != 2)
                {
                    Debug.WriteLine(caller + ": Invalid key/value pair (" + token + ")");
                    continue;
                }
                yield return new KeyValuePair<string, string>(pair[0], pair[1]);
            }
        }

        /// <summary>
        /// Parses "0x"-prefixed hex, or else decimal, into an unsigned integer.
        /// </summary>
        public static bool TryParseInteger(string s, out uint value)
        {
            value = 0;
            if (s == null) return false;

            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return uint.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Turns hex pairs into bytes in the order they stand, e.g. "01FF" gives { 0x01, 0xFF }.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
