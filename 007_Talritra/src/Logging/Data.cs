/*
 * Writes a byte dump into a log writer as decoded text between start and stop markers, and does
 * nothing when no writer is given.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace Talritra.Logging
{
    public static class Data
    {
        public static void Log(StreamWriter stream, byte[] data, Encoding encoding)
        {
            if (stream != null)
            {
                try
                {
                    // Without an encoding the system default is used. The start line counts bytes
                    // and the stop line counts decoded characters, which differ for multibyte
                    // encodings.
                    if (encoding == null)
                        encoding = Encoding.Default;

                    if (data != null)
                    {
                        stream.WriteLine($"Dump start: {data.Length} byte(s)");

                        var characters = encoding.GetChars(data);

                        stream.WriteLine(characters);
                        stream.WriteLine($"Dump stop: {characters.Length} char(s)");
                    }
                    else stream.WriteLine("Dump: 0 bytes");
                }
                catch (System.Exception exception)
                {
                    // Errors are written to the same writer instead of being thrown.
                    stream.WriteLine($"Dump exception: {exception.ToString()}");
                }
            }
        }
    }
}
