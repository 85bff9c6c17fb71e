/*
 * Logs a one-line debug summary of each message a communicator sends or receives. For each message
 * it parses the header by kind and prints the direction, a call tag, the method name resolved
 * through the supplied callback, and the payload size. The call tag starts with "o" for calls this
 * side made and "i" for calls it answers, so a request and its response carry matching tags in the
 * logs of both processes. Messages whose kind matches no case are not logged.
 */
namespace Eltador.Remote
{
    using System;
    using Eltador;

    public class CommunicationDebugLogger
    {
        private readonly ILogger _logger;
        private readonly Func<MethodId, string?> _methodIdResolver;

        public CommunicationDebugLogger(
            ILogger logger, Func<MethodId, string?> methodIdResolver)
        {
            _logger = logger;
            _methodIdResolver = methodIdResolver;
        }

        public void ConnectTo(ICommunicator communicator)
        {
            // Subscribes to both events, so every message passing through the communicator is
            // logged as it goes by.
            communicator.MessageSent += (_, args) => LogSent(args.Message);
            communicator.MessageReceived += (_, args) => LogReceived(args.Message);
        }
        
        /// <summary>
        /// For outgoing messages, requests and cancellations are tagged "o" and responses and
        /// failures "i". The incoming handler on the next line swaps the tags so each tag follows
        /// the side that made the call.
        /// </summary>
        private void LogSent(ArraySegment<byte> message) => LogMessage(message, "out", "i", "o");
        private void LogReceived(ArraySegment<byte> message) => LogMessage(message, "in ", "o", "i");
        
        private void LogMessage(
            ArraySegment<byte> message, string prefix, string inCall, string outCall)
        {
            switch (RemoteMessage.GetKind(message))
            {
                case RemoteMessage.Kind.Request:
                    var (callId, methodId, cancellable, messageBytes) =
                        RemoteMessage.ParseRequestMessage(message);

                    string? contextIds = null;
                    // Reads the first 16 bytes of the request payload as two Int64 values.
                    // BitConverter throws if fewer than 16 bytes remain after the offset.
                    var processGuid = BitConverter.ToInt64(messageBytes.Array!, messageBytes.Offset);
                    var generation = BitConverter.ToInt64(messageBytes.Array!, messageBytes.Offset + 8);
                    if (processGuid != 0 || generation != 0)
                    {
                        // Both values are printed only when at least one is nonzero. On received
                        // messages they are printed negated and in swapped order, so a pair (3 /
                        // 5) appears as (-5 / -3).
                        contextIds = prefix == "out"
                            ? $" context ({processGuid} / {generation})"
                            : $" context ({-generation} / {-processGuid})";
                    }
                    
                    // The resolver may return null for an unknown method id, which the
                    // interpolation prints as empty text. "(CT)" marks requests that were sent as
                    // cancellable.
                    _logger.LogDebug(
                        $"{prefix} [{outCall}{callId.Value}] {_methodIdResolver(methodId)}{(cancellable ? " (CT)" : null)}{contextIds}: " +
                        $"{messageBytes.Count} bytes");
                    break;
                
                case RemoteMessage.Kind.Response:
                    var (responseCallId, responseMethodId, responseBytes) =
                        RemoteMessage.ParseResponseMessage(message);
                    
                    _logger.LogDebug(
                        $"{prefix} [{inCall}{responseCallId.Value}] returns: " +
                        $"{responseBytes.Count} bytes ({responseMethodId})");
                    break;
                
                case RemoteMessage.Kind.Exception:
                    var (exCallId, exMethodId, exceptionBytes) = RemoteMessage.ParseExceptionMessage(message);
                    
                    _logger.LogDebug(
                        $"{prefix} [{inCall}{exCallId.Value}] fails: " +
                        $"{exceptionBytes.Count} bytes ({exMethodId})");
                    break;
                
                case RemoteMessage.Kind.Cleanup:
                    var cleanupCallId = RemoteMessage.ParseCleanupMessage(message);
                    _logger.LogDebug($"{prefix} [{outCall}{cleanupCallId.Value}] cleanup");
                    break;
                
                case RemoteMessage.Kind.Cancellation:
                    var cancellationCallId = RemoteMessage.ParseCancellationMessage(message);
                    _logger.LogDebug($"{prefix} [{outCall}{cancellationCallId.Value}] cancel");
                    break;
            }
        }
    }
}
