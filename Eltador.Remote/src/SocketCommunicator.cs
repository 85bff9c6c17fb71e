/*
 * Moves messages over a socket as frames: a 4-byte length prefix, written and read with
 * BitConverter, followed by the payload. Nothing arrives unless RunMessageLoopAsync is running. It
 * reads one frame at a time and raises MessageReceived with a new array for each message. A
 * one-slot semaphore serializes sends, so concurrent callers never interleave their prefixes and
 * payloads.
 */
using System.Buffers.Binary;
using System.Net.Sockets;

namespace Eltador.Remote;

public class SocketCommunicator : ICommunicator
{
    private readonly Socket _socket;

    private readonly SemaphoreSlim _sendSemaphore = new(1, 1);

    private const int InitialReceiveBufferSize = 64 * 1024;

    public SocketCommunicator(Socket socket)
    {
        _socket = socket;
    }

    /// <summary>
    /// Loops until a receive throws, as on disconnect or a negative length, and reuses the same
    /// length buffer on every pass.
    /// </summary>
    public async Task RunMessageLoopAsync()
    {
        var lengthBytes = new byte[4];
        while (true)
        {
            await ReceiveAsync(lengthBytes).ConfigureAwait(false);
            var length = BitConverter.ToInt32(lengthBytes);
            if (length < 0)
                throw new InvalidDataException($"Received message length {length} is negative.");
            var buffer = await ReceiveMessageAsync(length).ConfigureAwait(false);
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs { Message = new ArraySegment<byte>(buffer) });
        }
    }

    private async Task<byte[]> ReceiveMessageAsync(int length)
    {
        // Starts at no more than 64 KiB and doubles on demand, so a large claimed length is not
        // allocated up front. For 200000 bytes the buffer grows 65536, 131072, then 200000, always
        // ending at exactly length. A zero length returns an empty array.
        var buffer = new byte[Math.Min(length, InitialReceiveBufferSize)];
        var offset = 0;

        while (offset < length)
        {
            if (offset == buffer.Length)
                Array.Resize(ref buffer, (int)Math.Min(length, (long)buffer.Length * 2));
            var read = await ReceiveAsync(buffer, offset, buffer.Length - offset).ConfigureAwait(false);
            offset += read;
        }

        return buffer;
    }

    /// <summary>
    /// Keeps receiving until the whole array is filled, because one receive may return fewer bytes
    /// than asked.
    /// </summary>
    private async Task ReceiveAsync(byte[] buffer)
    {
        var offset = 0;

        while (offset < buffer.Length)
        {
            var current = offset;
            var read = await ReceiveAsync(buffer, offset, buffer.Length - offset).ConfigureAwait(false);
            offset = current + read;
        }
    }

    private Task<int> ReceiveAsync(byte[] buffer, int offset, int count)
    {
        // Continuations run asynchronously so that completing the source inside the socket
        // callback does not run the awaiting loop on that thread.
        var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        var args = new SocketAsyncEventArgs();

        args.SetBuffer(buffer, offset, count);
        args.Completed += (sender, args) =>
        {
            // A receive that transfers zero bytes is treated as the peer closing the connection.
            if (args.BytesTransferred == 0)
                tcs.TrySetException(new RemoteConnectionDisconnectedException());
            else
                tcs.TrySetResult(args.BytesTransferred);
        };

        // A false return means the receive finished synchronously and Completed will not fire, so
        // the result is read here instead.
        if (!_socket.ReceiveAsync(args))
        {
            if (args.BytesTransferred == 0) throw new RemoteConnectionDisconnectedException();
            return Task.FromResult(args.BytesTransferred);
        }

        return tcs.Task;
    }

    public async Task SendMessageAsync(ArraySegment<byte> message)
    {
        // Held across both the event and the send so that each frame goes out whole.
        await _sendSemaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            // Raised before any bytes are written, so handlers see the message even if the send
            // then fails.
            MessageSent?.Invoke(this, new MessageSentEventArgs { Message = message });
            var lengthBytes = new ArraySegment<byte>(BitConverter.GetBytes(message.Count));
            // The prefix and payload are passed together in a single send call.
            await _socket.SendAsync(new[] { lengthBytes, message }, SocketFlags.None).ConfigureAwait(false);
        }
        catch (ObjectDisposedException ex)
        {
            throw new RemoteConnectionDisconnectedException(ex);
        }
        catch (SocketException ex)
        {
            throw new RemoteConnectionDisconnectedException(ex);
        }
        finally
        {
            _sendSemaphore.Release();
        }
    }

    public event EventHandler<MessageSentEventArgs>? MessageSent;
    public event EventHandler<MessageReceivedEventArgs>? MessageReceived;
}
