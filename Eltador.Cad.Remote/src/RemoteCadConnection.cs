/*
 * Wraps one accepted socket to a CAD process. RunMessageLoopAsync builds the communicator and the
 * remote context, then runs until the loop ends. StartupAsync and ShutdownAsync send the
 * application startup and shutdown calls through that context. The context is created before the
 * first await, so the loop must be started before either call.
 */
using Eltador.Remote;

using System.Net.Sockets;
using System;
using System.Threading.Tasks;
using Eltador.Logging;
using static Eltador.Cad.Remote.MethodIds;

namespace Eltador.Cad.Remote;

public class RemoteCadConnection : Disposable
{
	private readonly RemoteLogic _logic;
	private readonly ILogger _logger;


	private RemoteContext? _context;

	public RemoteCadConnection(RemoteLogic logic, ILogger logger, Socket socket)
	{
		_logic  = logic;
		_logger = logger;
		Socket = socket;
	}

	internal Socket Socket { get; }

	/// <summary>
	/// Disposes the context if the loop created one, then the owned socket.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			_context?.Dispose();
			Socket.Dispose();
		}
	}

	public async Task RunMessageLoopAsync()
	{
		var communicator = new SocketCommunicator(Socket);

		var cadLogger = new CadCommunicationDebugLogger(_logger);
		cadLogger.ConnectTo(communicator);

		_context = new RemoteContext(_logic, communicator, _logger)
		{
			SuppressContextFlow = true
		};

		_logger.LogDebug("Starting message loop...");
		await communicator.RunMessageLoopAsync().ConfigureAwait(false);
	}

	public async Task StartupAsync(ICad cad)
	{
		// The null-forgiving access throws NullReferenceException if RunMessageLoopAsync has not
		// run yet.
		using var call = _context!.InitializeMethodCall(Application_Startup);
		call.Request.WriteReference(cad);
		await call.CallAsync().ConfigureAwait(false);
	}

	public async Task ShutdownAsync(ConsumerShutdownReason reason)
	{
		using var call = _context!.InitializeMethodCall(Application_Shutdown);
		// The reason travels as its int value.
		call.Request.Write((int) reason);
		await call.CallAsync().ConfigureAwait(false);
	}
}
