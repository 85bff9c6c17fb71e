/*
 * Abstracts a message transport that sends whole byte messages and raises events for messages sent
 * and received.
 */
using System.Buffers.Binary;

namespace Eltador.Remote;

public interface ICommunicator
{
    Task SendMessageAsync(ArraySegment<byte> message);

    event EventHandler<MessageSentEventArgs> MessageSent;

    event EventHandler<MessageReceivedEventArgs> MessageReceived;
}
