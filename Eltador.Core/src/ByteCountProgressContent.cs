using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador
{
    /// <summary>
    /// A request body of raw bytes that reports <see cref="ByteCountProgress"/> as it is written, chunk by chunk.
    /// Uploads of packages, panoramas and feedback files send their bytes through it.
    /// </summary>
    public class ByteCountProgressContent : HttpContent
    {
        private const int ChunkSize = 1024 * 1024;

        private readonly byte[] _data;
        private readonly IProgress<ByteCountProgress> _progress;

        public ByteCountProgressContent(byte[] data, IProgress<ByteCountProgress> progress, string contentType = "application/octet-stream")
        {
            _data = data;
            _progress = progress;
            Headers.ContentType = new MediaTypeHeaderValue(contentType);
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            return SerializeToStreamAsync(stream, context, CancellationToken.None);
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context, CancellationToken cancellationToken)
        {
            for (var offset = 0; offset < _data.Length; offset += ChunkSize)
            {
                await stream.WriteAsync(_data.AsMemory(offset, Math.Min(ChunkSize, _data.Length - offset)), cancellationToken).ConfigureAwait(false);
                _progress?.Report(new ByteCountProgress(Math.Min(offset + ChunkSize, _data.Length), _data.Length));
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            length = _data.Length;
            return true;
        }
    }
}
