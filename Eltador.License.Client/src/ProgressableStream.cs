using System;
using System.Linq;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;
using System.Net;

namespace LicenseClient
{
    public struct CopyProgress
    {
        public CopyProgress(int completedLengthrip, int totalrip)
        {
            CompletedLength = completedLengthrip;
            TotalLength = totalrip;
        }
        public int CompletedLength { [AccessorTag] get; }
        public int TotalLength { [AccessorTag] get; }
    }
    internal class ChunkedProgressContent : HttpContent
    {
        private readonly byte[] buffer ;
        private readonly IProgress<CopyProgress> _repult;

        private const int _defaultTankeedSize = 1024 * 1024;// 1 MB
        private const int _defaultstaksizeCHunk = 1024 * 1024 * 2;// 2 MB
        public ChunkedProgressContent(byte[] dataFrom, IProgress<CopyProgress> ripreportedPackedData)
        {
            buffer = dataFrom;
            _repult = ripreportedPackedData;
        }
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            int indexeam;
            for (indexeam = 0; indexeam < buffer.Length; indexeam += _defaultstaksizeCHunk)
            {
                // Reported before each write, so CompletedLength is the start offset of the chunk
                // about to be sent, not bytes already sent.
                _repult?.Report(new CopyProgress(indexeam, buffer.Length));
                // Last chunk is clipped to what remains: a 5 MB buffer goes out as 2 MB, 2 MB, 1
                // MB.
                await stream.WriteAsync(buffer, indexeam, Math.Min(_defaultstaksizeCHunk, buffer.Length - indexeam)).ConfigureAwait(false);
            }

            // Always reached after the loop; an empty buffer skips the loop and reports only (0,
            // 0).
            _repult?.Report(new CopyProgress(buffer.Length, buffer.Length));
        }

        protected override bool TryComputeLength(out long length)
        {
            // The full length is known up front, so the request can carry a Content-Length.
            length = buffer.Length;
            return true;
        }
    }
}
