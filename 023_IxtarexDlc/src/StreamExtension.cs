using System;
using System.IO;
using System.Threading.Tasks;

namespace Ixtarex.Dlc
{
    internal static class StreamExtension
    {
        /// <summary>
        /// Loops until exactly length bytes are read, throwing EndOfStreamException if the stream
        /// ends first.
        /// </summary>
        public static async Task ReadFullyAsync(this Stream stream, byte[] buffer, int offset, int length)
        {
            int remaining = length;
            while (remaining > 0)
            {
                // Each read is capped at buffer.Length rather than at the space left after offset,
                // so callers should keep offset + length within the buffer.
                int read = await stream.ReadAsync(buffer, offset, Math.Min(remaining, buffer.Length));
                if (read == 0)
                    throw new EndOfStreamException();
                if (read < 0) //This shouldn't happen with the readAsync that we use but .net documentation is ambiguous about this and the conversion from native is also unclear.
                    throw new Exception("Connection closed");

                // Advancing offset makes the next read continue where this one stopped.
                remaining -= read;
                offset += read;
            }
        }
    }
}
