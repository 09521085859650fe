/*
 * Static MD5 helpers that hash a file, a byte range or the UTF-8 bytes of a string, and that
 * compare or format the results. Each hashing method first calls EnsureCrypto, which creates one
 * MD5 instance on first use and keeps it in a static field for later calls.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Galtenor.Engine.Tools
{
    public static class Crypto
    {        
        private static MD5 md5 = null;

        public static byte[] CalculateFileMD5Hash(string filename)
        {
            EnsureCrypto();

            using (FileStream fs = File.OpenRead(filename))
            {
                return md5.ComputeHash(fs);
            }
        }

        public static byte[] CalculateMD5Hash(byte[] input, int offset = 0, int count = -1)
        {
            EnsureCrypto();

            // Offset 0 with a negative count hashes the whole array. In every other case the
            // offset and count are passed to ComputeHash unchanged.
            if (offset == 0 && count < 0)
            {
                return md5.ComputeHash(input);
            }

            return md5.ComputeHash(input, offset, count);                
        }

        public static string CalculateMD5Hash(string input)
        {
            EnsureCrypto();
                        
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            
            return HashToString(hash);
        }

        public static bool ByteHashesEquals(byte[] h1, byte[] h2)
        {
            if (h1.Length != h2.Length)
            {
                return false;
            }
            for (int i = 0; i < h1.Length; ++i)
            {
                if (h1[i] != h2[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static string ByteArrayToHexString(byte[] bytes, int offset = 0, int count = -1)
        {
            // A negative count covers everything from offset to the end of the array.
            if (count < 0)
            {
                count = bytes.Length - offset;
            }

            char[] c = new char[count * 2];
            int b;
            for (int i = 0; i < count; ++i)
            {                
                b = (bytes[offset + i] >> 4) & 0xF;
                // This maps a nibble to uppercase hex without a branch. For b below 10, (b - 10)
                // >> 31 is -1, so -7 is added and the result is 48 + b ('0' to '9'). From 10 up it
                // is 0, so the result is 55 + b, e.g. b = 11 gives 66, 'B'.
                c[i * 2] = (char)(55 + b + (((b - 10) >> 31) & -7));
                b = bytes[offset + i] & 0xF;
                c[i * 2 + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));
            }
            return new string(c);
        }

        /// <summary>
        /// The "x2" format gives lowercase hex, whereas ByteArrayToHexString gives uppercase.
        /// </summary>
        private static string HashToString(byte[] hash)
        {
            StringBuilder strBuilder = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
                strBuilder.Append(hash[i].ToString("x2"));

            return strBuilder.ToString();
        }

        private static void EnsureCrypto()
        {
            if (md5 == null)
            {                
                md5 = MD5.Create();
            }
        }
    }
}
