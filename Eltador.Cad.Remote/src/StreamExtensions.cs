using System.IO;

namespace Eltador
{
    /// <summary>
    /// Reading helpers for streams.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads exactly <paramref name="count"/> bytes; a stream that ends earlier throws
        /// <see cref="EndOfStreamException"/>.
        /// </summary>
        public static byte[] ReadBytesExact(this Stream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer);
            return buffer;
        }
    }
}
