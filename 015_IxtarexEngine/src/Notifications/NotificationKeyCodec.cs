/*
 * Encodes, decodes and matches notification keys, but every public method here leaves the key as
 * it is: Encode and Decode return their input for any format, and IsKeyMatching compares exactly.
 * The keys the scheduler encodes for scheduling and cancelling therefore equal the raw keys.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;

namespace Ixtarex.Engine.Notifications
{
    public class NotificationKeyCodec
    {
        public static string Encode(string key, NotificationKeyFormat valueFormat)
        {
            return key;
        }

        public static string Decode(string value, NotificationKeyFormat valueFormat)
        {
            return value;
        }

        public static bool IsKeyMatching(string key, string value, NotificationKeyFormat valueFormat)
        {
            // Ordinal, case-sensitive string equality, so two null strings also match.
            return key == value;
        }

        static string ToMD5(string key)
        {
            byte[] b = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            return BitConverter.ToInt32(b, 0).ToString();
        }
        static string FromMD5(string key)
        {
            byte[] b = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            return BitConverter.ToInt32(b, 0).ToString();
        }

        static string CompressHex(string hex)
        {
            return hex;
        }
    }
}
