/*
 * Opens a one-shot TCP listener on the IPv6 loopback address, reports the port the system picked,
 * and wraps the first accepted socket in a RemoteCadConnection that shares one RemoteLogic
 * configured in the constructor.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadServer
    {
        private readonly ILogger _logger;
        private readonly RemoteLogic _logic;

        public RemoteCadServer(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<RemoteCadServer>();
            _logic = new RemoteLogic(loggerFactory);
            RemoteCad.Configure(_logic);
        }

        public async Task<RemoteCadConnection> EstablishConnectionAsync(Action<int> onPortOpened, CancellationToken cancellationToken)
        {
            using var listenSocket = InitializeListener();

            var port = ((IPEndPoint) listenSocket.LocalEndPoint).Port;
            _logger.LogDebug($"Connection port: {port}");

            // Reported before waiting, so the caller can hand the port to the peer; the socket is
            // already listening, so a peer that connects at once waits in the backlog.
            onPortOpened(port);

            // On cancellation the accept throws and the using still closes the listener; after a
            // successful accept the listener is closed as well, so each call serves one
            // connection.
            var connectionSocket = await AcceptConnectionAsync(listenSocket, cancellationToken).ConfigureAwait(false);

            _logger.LogDebug($"Connection established: {((IPEndPoint) connectionSocket.LocalEndPoint).Port}");

            return new RemoteCadConnection(_logic, _logger, connectionSocket);
        }

        private static Socket InitializeListener()
        {
            var listenSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
            // Port 0 lets the system choose a free port, which is read back from LocalEndPoint
            // after binding.
            var listenEndpoint = new IPEndPoint(IPAddress.IPv6Loopback, 0);
            listenSocket.Bind(listenEndpoint);

            listenSocket.Listen(backlog: 1);
            return listenSocket;
        }

        private static Task<Socket> AcceptConnectionAsync(Socket listenSocket, CancellationToken cancellationToken)
        {
            return listenSocket.AcceptAsync(cancellationToken).AsTask();
        }
    }
}
