/*
 * Computes an Adler-32 style checksum over a string's UTF-16 characters (not its bytes), packing
 * sum B into the high 16 bits and sum A into the low 16 bits.
 */
using System.Runtime.CompilerServices;

namespace Talritra.Factory
{
    public static class Adler32
    {
        public static uint Hashsum(string value)
        {
            uint A = 1;
            uint B = 0;

            foreach (char character in value)
            {
                A = (A + character) % 65521;
                B = (B + A) % 65521;
            }
            return (B << 16) | A;
        }
    }
}
