/*
 * Holds static helpers: a short device id derived from the Unity device identifier, random 64-bit
 * transaction ids, a null-or-empty check, a millisecond Unix timestamp, and a small URI builder
 * that appends paths and escaped query pairs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace CaldaNix.Internal
{
    class TalvovikUtil
    {
        public static string CreateClientUdid()
        {
            string hwUdid = SystemInfo.deviceUniqueIdentifier;
            // An identifier that is not 40 characters long is replaced by its SHA-1 digest as 40
            // lowercase hex characters. A 40-character identifier is used as it is and must be hex
            // for the parsing below.
            if (hwUdid.Length != 40)
            {
                SHA1 sha = new SHA1CryptoServiceProvider();
                byte[] hashValue = sha.ComputeHash(Encoding.UTF8.GetBytes(hwUdid));
                StringBuilder strBuilder = new StringBuilder();
                foreach (var item in hashValue)
                {
                    strBuilder.Append(item.ToString("x2"));
                }
                hwUdid = strBuilder.ToString();
            }

            // Folds 40 hex characters into 10 bytes by XORing the pairs at positions 0-19 with
            // those at 20-39. For example, "0a" at the start and "ff" at index 20 give 0x0a ^ 0xff
            // = 0xf5, so the result is 20 hex characters.
            byte[] byteArr = new byte[10];
            for (int i = 0; i < byteArr.Length; i++)
            {
                byte b1 = Convert.ToByte(hwUdid.Substring(i * 2, 2), 16);
                byte b2 = Convert.ToByte(hwUdid.Substring((i * 2) + 20, 2), 16);
                byteArr[i] = (byte)(b1 ^ b2);
            }

            StringBuilder strBuilder2 = new StringBuilder();
            for (int ii = 0; ii < byteArr.Length; ii++)
            {
                strBuilder2.Append(byteArr[ii].ToString("x2"));
            }
            return strBuilder2.ToString();
        }

        public static long CreateTransactionId()
        {
            long val1 = 0, val2 = 0;

            // Packs the GUID's first eight bytes big-endian into val1 and the last eight into
            // val2, then XORs the two, so the result can be negative.
            System.Guid guid = System.Guid.NewGuid();
            byte[] bytes = guid.ToByteArray();

            for (int i = 0; i < 8; i++)
            {
                // The shift runs before each byte, so all 64 bits of each half take part.
                val1 <<= 8;
                val1 |= bytes[i];
            }
            for (int i = 8; i < 16; i++)
            {
                val2 <<= 8;
                val2 |= bytes[i];
            }

            val1 ^= val2;

            return val1;
        }

        public static bool IsNullorEmpty<T>(ICollection<T> collection)
        {
            // Null and an empty collection both return true.
            if (collection != null)
                return (collection.Count == 0);
            return true;
        }

        public static long GetUnixTimeStamp()
        {
            // Returns whole milliseconds since the Unix epoch, with the fraction truncated.
            return (long)(DateTime.UtcNow - new DateTime(1970,1,1,0,0,0)).TotalMilliseconds;
        }

        public class Uri
        {
            private UriBuilder uri;
            public Uri(string baseUri)
            {
                uri = new UriBuilder(baseUri);
            }

            public void AddPath(string path)
            {
                // The path is appended with no separator, so the caller supplies any slash.
                uri.Path += path;
            }

            public void AddQueryString(string key, string value)
            {
                string queryString = key + "=" + System.Uri.EscapeDataString(value);
                // UriBuilder.Query returns a leading '?', which is dropped before appending. For
                // example, "?a=1" plus ("b", "x y") is assigned as "a=1&b=x%20y". Only the value
                // is escaped, not the key.
                if (uri.Query != null && uri.Query.Length > 1)
                    uri.Query = uri.Query.Substring(1) + "&" + queryString;
                else
                    uri.Query = queryString;
            }

            public override string ToString()
            {
                return uri.ToString();
            }
        }
    }
}
