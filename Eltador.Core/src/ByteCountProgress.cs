namespace Eltador
{
    /// <summary>
    /// Progress of a transfer: bytes sent so far out of all bytes to send.
    /// </summary>
    public readonly struct ByteCountProgress
    {
        public ByteCountProgress(long completedLength, long totalLength)
        {
            CompletedLength = completedLength;
            TotalLength = totalLength;
        }

        public long CompletedLength { get; }

        public long TotalLength { get; }
    }
}
