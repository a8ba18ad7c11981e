/*
 * Hashing helpers: an XOR fingerprint of an exception chain, uppercase hex text for a byte array,
 * and the SHA-1 digest of a file's contents.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace Talritra.Factory
{
    public static class HashCode
    {
        public static int Generate(System.Exception exception)
        {
            // Starts at int.MaxValue and XORs in each exception type's hash down the inner chain.
            // Because XOR is used, two exceptions of the same type in one chain cancel each other
            // out.
            var hashCode = int.MaxValue;

            while (exception != null)
            {
                hashCode ^= exception.GetType().GetHashCode();

                // An aggregate's inner exceptions are folded in recursively and the walk stops, so
                // its InnerException is not counted a second time.
                if (exception is AggregateException aggregateException)
                {
                    foreach (var innerException in aggregateException.InnerExceptions)
                        hashCode ^= Generate(innerException);
                    break;
                }
                else exception = exception.InnerException;
            }

            return hashCode;
        }
        public static string Generate(byte[] hashCode)
        {
            // Each byte becomes two hex digits, hence the doubled capacity; e.g. {0x0A, 0xFF}
            // gives "0AFF".
            var stringBuilder = new StringBuilder(2 * hashCode.Length);

            foreach (var hashCodeByte in hashCode)
                stringBuilder.AppendFormat("{0:X2}", hashCodeByte);

            return stringBuilder.ToString();
        }

        public static class File
        {
            public static byte[] Generate(string path)
            {
                // The whole stream is hashed and closed before the digest is returned.
                using (var stream = System.IO.File.OpenRead(path))
                    return SHA1.Create().ComputeHash(stream);
            }
        }
    }
}
