/*
 * Encodes and decodes the headers of the messages exchanged between peers. Every message starts
 * with a Kind byte. Requests then carry a call id, a method id and a cancellation flag. Responses
 * and exceptions carry a call id and a cleanup byte, and cleanup and cancellation messages carry
 * only a call id. Writers emit a header through a BinaryWriter and the body follows it. Parsers
 * read a received segment in place and return the rest as a segment over the same array, without
 * copying.
 */
using System.Buffers.Binary;
using System.Runtime.Serialization;

namespace Eltador.Remote;

public static class RemoteMessage
{
    public enum Kind : byte
    {
        Request,
        Response,
        Exception,
        Cleanup,
        Cancellation
    }

    public enum Cleanup : byte
    {
        NoCleanup,
        CleanupRequired
    }

    /// <summary>
    /// Reads only the first byte and checks no length; each Parse method below checks its own
    /// minimum.
    /// </summary>
    public static Kind GetKind(ArraySegment<byte> message) => (Kind)message.Array![message.Offset];

    public static void WriteRequestHeader(BinaryWriter writer, CallId callId, MethodId methodId, bool supportCancellation)
    {
        writer.Write((byte)Kind.Request);
        writer.Write(callId.Value);
        writer.Write(methodId.Value);
        writer.Write(supportCancellation);
    }

    public static (CallId, MethodId, bool, ArraySegment<byte>) ParseRequestMessage(ArraySegment<byte> message)
    {
        // Ten bytes make the fixed header: kind (1), call id (4), method id (4) and cancellation
        // flag (1). A 14-byte message therefore leaves 4 bytes of parameters starting at Offset +
        // 10.
        if (message.Count < 10)
            throw new SerializationException($"Received message is too short with length {message.Count}.");

        var callId = new CallId(BitConverter.ToInt32(message.Array!, message.Offset + 1));
        var methodId = new MethodId(BitConverter.ToInt32(message.Array!, message.Offset + 5));
        var supportCancellation = BitConverter.ToBoolean(message.Array!, message.Offset + 9);
        var parameters = new ArraySegment<byte>(message.Array!, message.Offset + 10, message.Count - 10);

        return (callId, methodId, supportCancellation, parameters);
    }

    public static void WriteResponseHeader(BinaryWriter writer, CallId callId)
    {
        writer.Write((byte)Kind.Response);
        writer.Write(callId.Value);
        writer.Write((byte)Cleanup.NoCleanup);
    }

    public static (CallId, Cleanup, ArraySegment<byte>) ParseResponseMessage(ArraySegment<byte> message)
    {
        // Six bytes cover the kind, the call id and the cleanup byte. The cleanup byte sits at
        // Offset + 5, the same slot that SetCleanupRequired overwrites.
        if (message.Count < 6)
            throw new SerializationException($"Received message is too short with length {message.Count}.");

        var callId = new CallId(BitConverter.ToInt32(message.Array!, message.Offset + 1));
        var cleanup = (Cleanup)message.Array![message.Offset + 5];
        var content = new ArraySegment<byte>(message.Array!, message.Offset + 6, message.Count - 6);

        return (callId, cleanup, content);
    }

    public static void WriteExceptionHeader(BinaryWriter writer, CallId callId)
    {
        writer.Write((byte)Kind.Exception);
        writer.Write(callId.Value);
        writer.Write((byte)Cleanup.NoCleanup);
    }

    /// <summary>
    /// Exception messages share the response layout, so the same parser and length check apply.
    /// </summary>
    public static (CallId, Cleanup, ArraySegment<byte>) ParseExceptionMessage(ArraySegment<byte> message)
        => ParseResponseMessage(message);

    /// <summary>
    /// Patches an already written response or exception message in place, because both header
    /// writers always emit NoCleanup.
    /// </summary>
    public static void SetCleanupRequired(ArraySegment<byte> message)
        => message.Array![message.Offset + 5] = (byte)Cleanup.CleanupRequired;

    public static ArraySegment<byte> CreateCleanupMessage(CallId callId)
    {
        // Five bytes hold the kind followed by the call id, which TryWriteBytes fills starting at
        // index 1.
        var message = new byte[] { (byte)Kind.Cleanup, 0, 0, 0, 0 };
        BitConverter.TryWriteBytes(message.AsSpan(1), callId.Value);
        return new ArraySegment<byte>(message);
    }

    public static CallId ParseCleanupMessage(ArraySegment<byte> message)
    {
        if (message.Count < 5)
            throw new SerializationException($"Received message is too short with length {message.Count}.");

        return new CallId(BitConverter.ToInt32(message.Array!, message.Offset + 1));
    }

    public static ArraySegment<byte> CreateCancellationMessage(CallId callId)
    {
        var message = new byte[] { (byte)Kind.Cancellation, 0, 0, 0, 0 };
        BitConverter.TryWriteBytes(message.AsSpan(1), callId.Value);
        return new ArraySegment<byte>(message);
    }

    public static CallId ParseCancellationMessage(ArraySegment<byte> message)
    {
        if (message.Count < 5)
            throw new SerializationException($"Received message is too short with length {message.Count}.");

        return new CallId(BitConverter.ToInt32(message.Array!, message.Offset + 1));
    }
}
