/*
 * Copies streams, gzips text to Base64 and back, and hashes strings. Zip runs CopyTo as a nested
 * coroutine that writes in small slices and yields to keep each step short, while SyncZip and
 * Unzip use the blocking SyncCopyTo. Compression turns UTF-8 bytes into gzip and then Base64, the
 * form Unzip reverses.
 */
using System;
using System.IO.Compression;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Diagnostics;

namespace Melnovia
{
    public class SerializationHelper
    {
        public SerializationHelper()
        {
        }

        public static void SyncCopyTo(Stream src, Stream dest) 
        {
            byte[] bytes = new byte[4096];
            int cnt;

            // Copies 4096-byte chunks until Read returns 0 at the end of the stream.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
        

        /// <summary>
        /// Writes each chunk in 128-byte slices, yielding when over 15 ms passed since the timer
        /// restarted and once after every chunk; nothing is copied unless the caller iterates it.
        /// </summary>
        public static IEnumerator CopyTo(Stream src, Stream dest) 
        {
			Stopwatch timer = Stopwatch.StartNew();
            byte[] bytes = new byte[4096];
            int cnt;

            while((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                int offset = 0;
                do {    
                    if(timer.ElapsedMilliseconds > 15)
                    {
                        yield return null;
                        timer.Reset();
                        timer.Start();
                    }
                    int next = Math.Min(cnt, 128);
                    dest.Write(bytes, offset, next);
                    cnt -= next;
                    offset += next;
                }while(cnt > 0);

                yield return null;
            }
        }

        public static string SyncZip(string unzippedString)
        {
            string zippedString = null;
            byte[] bytes = Encoding.UTF8.GetBytes(unzippedString);

            using (MemoryStream msi = new MemoryStream(bytes))
            using (MemoryStream mso = new MemoryStream())
            {
                // The gzip stream is disposed before ToArray so its remaining output reaches mso.
                using (GZipStream gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    SerializationHelper.SyncCopyTo(msi, gs);
                }
                byte[] resultBytes = mso.ToArray ();
                zippedString = Convert.ToBase64String(resultBytes);
            }

            return zippedString;
        }

        public static IEnumerator Zip(string unzippedString, Action<string> onZipComplete)
        {
            string zippedString = null;
            byte[] bytes = Encoding.UTF8.GetBytes(unzippedString);

            using (MemoryStream msi = new MemoryStream(bytes))
            using (MemoryStream mso = new MemoryStream())
            {
                using (GZipStream gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    // A Unity coroutine runs this nested copy to completion before continuing, so
                    // the callback gets the result only afterwards.
                    yield return SerializationHelper.CopyTo(msi, gs);
                }
                byte[] resultBytes = mso.ToArray ();
                zippedString = Convert.ToBase64String(resultBytes);
            }

            onZipComplete (zippedString);
        }

        public static bool IsBase64String(string s)
        {
            // Needs a length divisible by 4 and only Base64 characters with trailing '='; an empty
            // string passes.
            s = s.Trim();
            return (s.Length % 4 == 0) && System.Text.RegularExpressions.Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", System.Text.RegularExpressions.RegexOptions.None);
        }

        public static string Unzip(string base64Zip)
        {
            // Non-Base64 input makes FromBase64String throw a FormatException.
            byte[] compressedBytes = Convert.FromBase64String(base64Zip);
            using (MemoryStream msi = new MemoryStream(compressedBytes))
            using (MemoryStream mso = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(msi, CompressionMode.Decompress))
                {
                    SyncCopyTo (gz, mso);
                }
                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }

        /// <summary>
        /// Two lowercase hex digits per byte, so an MD5 hash becomes 32 characters.
        /// </summary>
        private static string encode(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int n=0; n < bytes.Length; ++n)
            {
                sb.Append(bytes[n].ToString("x2"));
            }   
            return sb.ToString();
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of s followed by seed, as lowercase hex; equal input and seed
        /// give equal output.
        /// </summary>
        public static string Hash(string s, string seed = "YOUR_HASH_SEED")
        {
            MD5 checksumAlgo = MD5.Create();
            string saltedString = s + seed;
            byte[] encodedValue = Encoding.UTF8.GetBytes(saltedString);
            byte[] hash = checksumAlgo.ComputeHash(encodedValue);
            return encode(hash);
        }
    }
}
