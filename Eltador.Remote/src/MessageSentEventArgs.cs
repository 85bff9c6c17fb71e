/*
 * Event data that carries the raw bytes of a sent message.
 */
namespace Eltador.Remote
{
    using System;

    public class MessageSentEventArgs : EventArgs
    {
        public ArraySegment<byte> Message { get; init; }
    }
}
