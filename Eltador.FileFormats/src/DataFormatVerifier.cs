/*
 * Tests whether a seekable stream's content is JPEG, PNG or a zip archive, by matching its leading
 * bytes or by trying to open it as an archive. Each check reads from the current position, then
 * rewinds to the start and leaves the stream open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
namespace Eltador.FileFormats
{
    public static class DataFormatVerifier
    {
        public static bool IsJpegData(Stream stream)
        {
            ThrowIfStreamIsNotSeekable(stream);
            // Fewer than four bytes can't hold the two 16-bit values read below.
            if (stream.Length < 4)
            {
                return false;
            }
            // leaveOpen stops disposal of the reader from closing the caller's stream.
            using var reader = new BinaryReader(stream, Encoding.Default, leaveOpen: true);
            // BinaryReader reads little-endian, so each constant's low byte is the earlier byte in
            // the stream.
            var hasStartOfImageHeader = reader.ReadUInt16() == 0xd8ff;
            var APP_MARKER = reader.ReadUInt16();
            // Any second value other than these two yields false, even after a matching first
            // value.
            var hasAdditionalContent = APP_MARKER == 0xE0FF || APP_MARKER == 0xE1FF;
            stream.Seek(0, SeekOrigin.Begin);
            return hasStartOfImageHeader && hasAdditionalContent;
        }
        public static bool IsPngData(Stream stream)
        {
            ThrowIfStreamIsNotSeekable(stream);
            if (stream.Length < 8)
            {
                return false;
            }
            using var reader = new BinaryReader(stream, Encoding.Default, leaveOpen: true);
            var hasPngHeader = reader.ReadUInt32() == 0x474e5089;
            // Both four-byte reads must match for the stream to count as PNG.
            var hasIHDRChunk = reader.ReadUInt32() == 0xa1a0a0d;
            stream.Seek(0, SeekOrigin.Begin);
            return hasPngHeader && hasIHDRChunk;
        }
        public static bool IsCompressedData(Stream stream)
        {
            ThrowIfStreamIsNotSeekable(stream);
            try
            {
                // Data that isn't a readable zip archive throws here.
                using (new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    return true;
                }
            }
            catch
            {
                // Any exception means false, and the stream is still rewound.
                stream.Seek(0, SeekOrigin.Begin);
                return false;
            }
        }
        private static void ThrowIfStreamIsNotSeekable(Stream stream)
        {
            if (!stream.CanSeek)
            {
                // Every check reads Length or rewinds with Seek, which need seeking.
                throw new ArgumentException("Stream must be seekable");
            }
        }
    }
}
