using System.IO;

namespace Eltador.FileFormats
{
    /// <summary>
    /// Holds a block of binary data in memory. SetData copies from the stream's current position;
    /// subclasses may reject data in VerifyStream before it is kept.
    /// </summary>
    public abstract class BinaryDataContainer
    {
        private byte[] _data = [];

        public bool HasData => _data.Length > 0;

        public void SetData(Stream stream)
        {
            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);
            VerifyStream(memoryStream);
            _data = memoryStream.ToArray();
        }

        /// <summary>
        /// A read-only stream over the data, so callers cannot alter the stored bytes.
        /// </summary>
        public Stream GetStream() => new MemoryStream(_data, writable: false);

        protected virtual void VerifyStream(MemoryStream stream) { }
    }
}
