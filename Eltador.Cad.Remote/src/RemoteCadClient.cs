/*
 * Runs the client side of the CAD connection. The constructor registers the CAD proxy types and
 * two application methods. ConnectAndRunMessageLoopAsync then connects over TCP to the IPv6
 * loopback on the given port and processes messages until the link ends. A startup message hands
 * the ICad reference to the startup callback, and the shutdown callback runs on a shutdown message
 * or, if none arrived, when the loop ends.
 */
using Eltador.Remote;
using System.Net;
using System.Net.Sockets;

namespace Eltador.Cad.Remote
{
    public class RemoteCadClient
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        private readonly Func<ICad, Task> _startupAsync;
        private readonly Func<ConsumerShutdownReason, Task> _shutdownAsync;

        private readonly RemoteLogic _logic;
        /// <summary>
        /// Set by the shutdown message handler and checked after the message loop, so the shutdown
        /// callback does not run a second time.
        /// </summary>
        private bool _shutdownInitiated;

        public RemoteCadClient(
            ILoggerFactory loggerFactory,
            Func<ICad, Task> startupAsync,
            Func<ConsumerShutdownReason, Task> shutdownAsync)
        {
            _loggerFactory = loggerFactory;
            _logger = _loggerFactory.CreateLogger<RemoteCadClient>();

            _startupAsync = startupAsync;
            _shutdownAsync = shutdownAsync;

            _logic = new RemoteLogic(_loggerFactory);
            RemoteCad.Configure(_logic);

            _logic.RegisterMethod(MethodIds.Application_Startup, StartupApplicationAsync);
            _logic.RegisterMethod(MethodIds.Application_Shutdown, ShutdownApplicationAsync);
        }

        public async Task ConnectAndRunMessageLoopAsync(int port)
        {
            _logger.LogDebug($"Connecting on port {port}...");

            using var socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);

            // A failure to connect throws before the try block, so no shutdown callback runs in
            // that case.
            await socket.ConnectAsync(IPAddress.IPv6Loopback, port).ConfigureAwait(false);
            _logger.LogDebug("Connection established");

            var communicator = new SocketCommunicator(socket);

            new CadCommunicationDebugLogger(_logger).ConnectTo(communicator);

            using var context = new RemoteContext(_logic, communicator, _logger);

            try
            {
                try
                {
                    // A disconnect ends the loop quietly; any other exception still runs the
                    // finally block and then propagates to the caller.
                    await communicator.RunMessageLoopAsync().ConfigureAwait(false);
                }
                catch (RemoteConnectionDisconnectedException)
                {
                }
            }
            finally
            {
                if (!_shutdownInitiated)
                {
                    _logger.LogWarning("Shutdown was not initiated yet. Do it now!");
                    await _shutdownAsync(ConsumerShutdownReason.ApplicationExited).ConfigureAwait(false);
                }
            }
        }

        private async Task StartupApplicationAsync(RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var cad = await request.ReadReferenceAsync<ICad>();

            await _startupAsync(cad).ConfigureAwait(false);
        }

        private async Task ShutdownApplicationAsync(RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var reason = (ConsumerShutdownReason)request.ReadInt32();
            // The flag is set before the callback is awaited, so even if the callback throws, the
            // finally block in the loop will not call it again.
            _shutdownInitiated = true;

            await _shutdownAsync(reason).ConfigureAwait(false);
        }
    }
}
