/*
 * String, byte-array and JSON helpers written as extension methods: hex encodings, Base64 over
 * UTF-8, MD5 digests and a small text substitution. For null or whitespace input, several of them
 * return an empty string, null or the input unchanged instead of throwing.
 */
using Newtonsoft.Json.Linq;
using VELROBEX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PowerPointAddIn1
{
    public static class UtilExtention
    {
        /// <summary>
        /// String to Hex
        /// </summary>
        public static string toHex(this string str)
        {
            string r = string.Empty;
            if (!string.IsNullOrWhiteSpace(str))
            {
                // Encoding.Default is the system ANSI code page, so the result depends on the
                // machine; "AB" gives "4142" in lowercase two-digit hex.
                byte[] sourcebytes = Encoding.Default.GetBytes(str);
                var sb = new StringBuilder();
                foreach (byte b in sourcebytes)
                {
                    sb.AppendFormat("{0:x2}", b);
                }
                r = sb.ToString();
            }
            return r;
        }

        /// <summary>
        /// Append string if doesn't exist.
        /// </summary>
        public static List<string> AppendOrIgnorecase(this List<string> beforeLst, string add)
        {
            // List.Contains compares strings exactly, so "a" and "A" are both kept; a null list is
            // returned as null.
            if (beforeLst != null && !beforeLst.Contains(add))
            {
                beforeLst.Add(add);
            }

            return beforeLst;
        }

        /// <summary>
        /// Judge whether contains key or not.
        /// </summary>
        public static bool Contains(this JObject obj, string key)
        {
            bool rst = false;
            // Any exception, including one from a null obj, is swallowed and reported as false.
            try
            {
                JToken tok = null;
                rst = obj.TryGetValue(key, out tok);
            }
            catch (Exception)
            {
            }
            return rst;
        }

        /// <summary>
        /// convert string to base64.
        /// </summary>
        public static string GetBase64(this string str)
        {
            // "hi" becomes "aGk="; a null string throws.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// convert string from base64.
        /// </summary>
        public static string fromBase64(this string str)
        {
            // Input that is not valid Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }

        public static string GetMd5(this string filename)
        {
            string result = string.Empty;
            try
            {
                // Reading fails for a missing or unreadable path, and the catch then hashes the
                // UTF-8 bytes of the string itself, so a non-null input still yields 32 uppercase
                // hex digits.
                byte[] content = File.ReadAllBytes(filename);
                var md5 = MD5.Create();
                result = md5.ComputeHash(content).ToHexString();
            }
            catch (Exception)
            {
                byte[] content = Encoding.UTF8.GetBytes(filename);
                var md5 = MD5.Create();
                result = md5.ComputeHash(content).ToHexString();
            }
            return result;
        }

        public static byte[] GetMd5(this byte[] value)
        {
            byte[] result = null;
            if (value != null)
            {
                var md5 = MD5.Create();
                // Returns the raw 16-byte digest; null input gives null.
                result = md5.ComputeHash(value);
            }
            return result;
        }

        public static string ToHexString(this byte[] bytes)
        {
            string result = string.Empty;
            if (bytes != null && bytes.Length != 0)
            {
                foreach (var b in bytes)
                {
                    // Uppercase, unlike toHex: { 0x0A, 0xFF } gives "0AFF".
                    result += string.Format("{0:X2}", b);
                }
            }
            return result;
        }

        public static byte[] GetUtf8(this string value)
        {
            byte[] result = null;
            // Whitespace-only or null input returns null, not an empty array.
            if (!string.IsNullOrWhiteSpace(value))
            {
                result = Encoding.UTF8.GetBytes(value);
            }
            return result;
        }

        public static string UtilsReplace(this string value)
        {
            string result = value;
            if (!string.IsNullOrWhiteSpace(result))
            {
                // "a%20b~" becomes "a+b7E"; null or whitespace input comes back unchanged.
                result = result.Replace("%20", "+").Replace("~", "7E");
            }
            return result;
        }
    }
}
