/*
 * Queues work and runs it when the host invokes the registered callback on its API thread. The
 * thread that constructs the instance is recorded as that thread, and VerifyAccess rejects calls
 * from any other.
 */
namespace Eltador.Archicad.Plugin.Threading;

using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Threading;

// Dispatches tasks to allowed Archicad API calling context.
public class ArchicadDispatcher : CadDispatcher, IArchicadDispatcher
{
	private readonly IHostApi _hostApi;
	private readonly HostApi.OnDispatcher _execute;
	private readonly System.Threading.Thread _dispatcherThread;

	public ArchicadDispatcher(IHostApi hostApi, IOperatingSystemDispatcher internalDispatcher, ILogger logger)
		: base(internalDispatcher, DispatchMode.Manual, new DispatchQueue(), logger)
	{
		_hostApi = hostApi;
		// Kept in a field so the registered delegate instance stays referenced for as long as the
		// dispatcher does.
		_execute = Dispatch;
		_dispatcherThread = System.Threading.Thread.CurrentThread;

		var errorCode = RegisterDispatchCallback();
		if (errorCode != HostApiErrCode.NoError) {
			throw new ArchicadInternalException(errorCode, $"Failed to register API dispatch callback.");
		}
	}

	private HostApiErrCode RegisterDispatchCallback()
	{
		return _hostApi.ELTADOR_RegisterDispatcherCallback(_execute);
	}

	/// <summary>
	/// Staged work runs when the host calls back on its API thread; the trigger asks it to.
	/// </summary>
	protected override void Stage(IGuardedAction guardedAction)
	{
		// The action is queued before the trigger, so a callback fired by the trigger already
		// finds it.
		base.Stage(guardedAction);
		_hostApi.ELTADOR_TriggerDispatcherCallback();
	}

	public void VerifyAccess()
	{
		if (!ReferenceEquals(System.Threading.Thread.CurrentThread, _dispatcherThread)) {
			throw new System.InvalidOperationException("No API access in this thread.");
		}
	}
}
