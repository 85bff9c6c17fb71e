/*
 * Runs a CAD program as a child process and keeps a remote connection to it. StartupOnceAsync
 * launches the process with the listening port, waits for the socket, starts the message loop and
 * sends startup. MaintainConnectionAsync waits for that loop to end. The loop in StartupAsync
 * repeats both through the restart dispatcher until ShutdownAsync is called. _connection and
 * _shutdownWasCalled are shared by these paths and written only under a one-slot semaphore.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Execution;
using Eltador.Logging;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

public class RemoteCadConsumer : ICadConsumer
{
	private readonly ILogger _logger;
	private readonly IProcessProvider _processProvider;
	private readonly IProcessStartInfoProvider _processStartInfoProvider;
	private readonly RemoteCadServer _server;
	private readonly ICadConnectionRestartDispatcher _restartDispatcher;

	/// <summary>
	/// Null whenever no connection is live, and the Socket property then returns null.
	/// </summary>
	private RemoteCadConnection _connection = null!;
	/// <summary>
	/// Set once by ShutdownAsync and never cleared. It ends the restart loop and makes
	/// SetConnectionAsync refuse new connections.
	/// </summary>
	private bool _shutdownWasCalled;
	private readonly SemaphoreSlim _lock = new(1, 1);

	internal Socket? Socket => _connection?.Socket;

	public RemoteCadConsumer(
		ILogger logger,
		IProcessProvider processProvider,
		IProcessStartInfoProvider processStartInfoProvider,
		RemoteCadServer server,
		ICadConnectionRestartDispatcher restartDispatcher)
	{
		_logger = logger;
		_processProvider = processProvider;
		_processStartInfoProvider = processStartInfoProvider;
		_server = server;
		_restartDispatcher = restartDispatcher;
	}

	/// <summary>
	/// Returns once the first connection has finished startup, or throws if that fails. The inner
	/// task completes only when the restart loop ends, and carries any exception from a failed
	/// restart.
	/// </summary>
	public async Task<Task> StartupAsync(ICad cad)
	{
		_logger.LogInformation("Startup remote CAD consumer ...");

		// Note: We need to pass the first connection in a synchronous and later connections in an asynchronous manner.
		// The reason is that later connections need to able to cancel the synchronous initialization if the application
		// is shutdown using a call to `ShutdownAsync`.
		// This is sadly not possible for connections, which are initiated synchronously.
		int restartAttempt = 0;
		// restartAttempt is 0 for the first launch and grows by one per restart. It is passed to
		// the child in ApplicationArgs.
		var (connection, messageLoopTask) = await StartupOnceAsync(cad, restartAttempt++).ConfigureAwait(false);
		return Task.Run(() =>
		{
			return RunConnectionBlockingAsync();

			async Task RunConnectionBlockingAsync()
			{
				await MaintainConnectionAsync(connection, messageLoopTask).ConfigureAwait(false);
				// The flag is checked only after a connection ends. A shutdown during a restart is
				// instead caught when SetConnectionAsync throws.
				while (!_shutdownWasCalled)
				{
					// Note: Rendering sync is only reinitialized if all live sync was closed.
					_logger.LogInformation("Disconnect remote connection ...");
					await cad.RenderingSync.StopAllLiveSyncAsync();

					_logger.LogInformation("Restart remote connection ...");
					(connection, messageLoopTask) = await _restartDispatcher.InvokeAsync(() => StartupOnceAsync(cad, restartAttempt++)).Unwrap().ConfigureAwait(false);
					await MaintainConnectionAsync(connection, messageLoopTask).ConfigureAwait(false);
				}
			}
		});
	}

	/// <summary>
	/// Callers through the interface receive the outer task, so they wait only for the first
	/// startup and not for the restart loop.
	/// </summary>
	Task ICadConsumer.StartupAsync(ICad cad)
	{
		return StartupAsync(cad);
	}

	private async Task<(RemoteCadConnection connection, Task messageLoopTask)> StartupOnceAsync(ICad cad, int restartAttempt)
	{
		_logger.LogInformation("Startup remote connection ...");

		try
		{
			// Completed by the process Exited event, so an exit can be told apart from a
			// successful connect.
			var processCompletion = new TaskCompletionSource<int>();

			var connectingCancellationTokenSource = new CancellationTokenSource();
			// The callback gets the port the server listens on and launches the child with it. The
			// token is cancelled only if the process exits first.
			var connectionTask = _server.EstablishConnectionAsync(
				port =>
				{
					var applicationArgsString = new ApplicationArgs(port, WaitDebugger: false, RestartAttempt: restartAttempt).ToString();
					var startInfo = _processStartInfoProvider.GetProcessStartInfo(applicationArgsString);
					_logger.LogInformation($"Start process: {startInfo.FileName} {startInfo.Arguments}");
					var process = StartProcess(startInfo);
					process.Exited += (_, _) => processCompletion.SetResult(0);
					process.EnableRaisingEvents = true;
				},
				connectingCancellationTokenSource.Token);

			var processCloseTask = processCompletion.Task;
			// If the child exits while the server still waits, WhenAny returns processCloseTask.
			// The pending connect is then cancelled and the attempt fails.
			if (await Task.WhenAny(processCloseTask, connectionTask).ConfigureAwait(false) == processCloseTask)
			{
				connectingCancellationTokenSource.Cancel();
				throw new RemoteConnectionDisconnectedException("Process closed before connection was established.");
			}
			var connection = await connectionTask.ConfigureAwait(false);

			try
			{
				// The loop starts first because it creates the context that StartupAsync uses.
				var messageLoopTask = connection.RunMessageLoopAsync();
				var startupTask = connection.StartupAsync(cad);

				// If the loop finishes first, the remote side closed while startup was still
				// pending.
				if (await Task.WhenAny(messageLoopTask, startupTask).ConfigureAwait(false) == messageLoopTask)
				{
					throw new RemoteConnectionDisconnectedException("Remote connection closed before startup finished.");
				}
				// Awaited again to surface any exception the startup call threw.
				await startupTask;

				// This may throw if shutdown has already happened, and the catch below then
				// disposes the connection.
				await SetConnectionAsync(connection).ConfigureAwait(false);
				return (connection, messageLoopTask);
			}
			catch
			{
				// Any failure after the socket is accepted disposes the connection here. On
				// success, ownership passes to MaintainConnectionAsync.
				connection.Dispose();
				throw;
			}
		}
		catch (Exception exception)
		{
			// Logged and rethrown, so both the first startup and each restart see the original
			// exception.
			_logger.LogException(exception, "Failed to establish remote connection.");
		throw;
		}
	}

	private async Task MaintainConnectionAsync(RemoteCadConnection connection, Task messageLoopTask)
	{
		// The using disposes the connection when the loop ends, however it ends.
		using (connection)
		{
			try
			{
				await messageLoopTask.ConfigureAwait(false);
			}
			catch (RemoteConnectionDisconnectedException)
			{
				_logger.LogInformation("Remote connection closed.");
			}
			finally
			{
				await SetConnectionAsync(null).ConfigureAwait(false);
			}
		}
	}

	private async Task SetConnectionAsync(RemoteCadConnection? connection)
	{
		await _lock.WaitAsync().ConfigureAwait(false);
		try
		{
			// Storing null always passes. Only a new connection after shutdown is refused.
			if (_shutdownWasCalled && connection != null)
			{
				// It's a bit sacricifal but it's okay. Can actually ocurrs when user closes plugin during process initialization.
				// Can also be a bug though.
				throw new InvalidOperationException("Remote connection unstable. Shutdown already called.");
			}
			_connection = connection!;
		}
		finally
		{
			_lock.Release();
		}
	}

	public async Task ShutdownAsync(ConsumerShutdownReason reason)
	{
		await _lock.WaitAsync().ConfigureAwait(false);
		RemoteCadConnection connection;
		try
		{
			// Reading the connection and setting the flag in one locked step means any startup
			// that has not yet stored its connection will be refused.
			connection = _connection;
			_shutdownWasCalled = true;
		}
		finally
		{
			_lock.Release();
		}
		//synchronization has to happen outside of the lock, otherwise the finally of startupasync would block

		if (connection != null)
		{
			try
			{
				// A disconnect during the shutdown call is ignored, while any other exception
				// reaches the caller.
				await connection.ShutdownAsync(reason).ConfigureAwait(false);
			}
			catch (RemoteConnectionDisconnectedException) { }
		}
	}

	private IProcessHandle StartProcess(ProcessStartInfo startInfo)
	{
		// On Windows at or above version 5.1.2600, the child is started without inherited file
		// handles. Elsewhere the plain start is used.
		if (OperatingSystem.IsWindowsVersionAtLeast(5, 1, 2600))
		{
			if (HasCustomEnvironmentVariables(startInfo))
			{
				// It is unclear whether InteropServices supports this yet.
				// .netframework don't have such support at all.
				throw new NotImplementedException("Environment variables not implemented for Windows yet.");
			}
			return _processProvider.StartWithoutInheritedFileHandles(startInfo);
		}

		return _processProvider.Start(startInfo);
	}

	private static bool HasCustomEnvironmentVariables(ProcessStartInfo startInfo)
	{
		// Only counts are compared. For example, adding one variable to a start info that copied
		// 40 gives 41 against 40 and returns true.
		return Environment.GetEnvironmentVariables().Count != startInfo.Environment.Count;
	}
}
