/*
 * Event data that carries the raw bytes of a received message.
 */
namespace Eltador.Remote
{
    using System;

    public class MessageReceivedEventArgs : EventArgs
    {
        public ArraySegment<byte> Message { get; init; }
    }
}
