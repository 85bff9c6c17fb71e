/*
 * Reports SketchUp as the host CAD with its brand name and version, stores the Eltador version and
 * the app user model id given to it, and dispatches an empty action to the CAD dispatcher on
 * request.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin
{
	/// <summary>
	/// Implementation of ICadEnvironment for SketchUp host.
	/// </summary>
	public class SketchupEnvironment : Cad.ICadEnvironment
	{
		//cached for API access which is only possible in main thread
		private readonly nint _hostWindowHandle;

		private readonly ICadDispatcher _cadDispatcher;

		public SketchupEnvironment(ICadDispatcher cadDispatcher, WindowHandles windowHandles, ISketchup sketchup)
		{
			_cadDispatcher = cadDispatcher;
			// Read once here, because the handle is only available from the main thread.
			_hostWindowHandle = windowHandles.ProcessMainWindowHandle;
			CadVersionInformation = new SketchupVersion(sketchup.Version);
		}

		public Cad.HostCad HostCad => Cad.HostCad.Sketchup;
		public string HostBrandName => "SketchUp";
		public Cad.ICadVersionInformation CadVersionInformation { get; }
		public string EltadorVersion { get; private set; }
		public string HostAppUserModelId { get; private set; }

		public Task SetEltadorVersionAsync(string version)
		{
			EltadorVersion = version;
			return Task.CompletedTask;
		}

		public Task<string> GetHostAppUserModelIdAsync() => Task.FromResult(HostAppUserModelId);

		public Task SetHostAppUserModelIdAsync(string appId)
		{
			HostAppUserModelId = appId;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Always answers false, so no process is allowed to take the foreground through this host.
		/// </summary>
		public Task<bool> AllowSetForegroundWindowAsync(int processId) => Task.FromResult(false);

		/// <summary>
		/// Does nothing and completes at once.
		/// </summary>
		public Task ActivateHostApplicationAsync() => Task.CompletedTask;

		public event EventHandler<AsyncEventArgs> HostApplicationActivated;
		public event EventHandler<AsyncEventArgs> HostApplicationDeactivated;

		public nint GetHostWindowHandle()
		{
			return _hostWindowHandle;
		}

		public event EventHandler<AsyncEventArgs> BlockedApiAccessDetected;
		public event EventHandler<AsyncEventArgs> ApiAccessAvailable;

		public Task ExecuteNopInApiContextAsync()
		{
			// The empty action completes only once the dispatcher runs it, so awaiting it waits
			// until the API context has processed the work queued before it.
			return _cadDispatcher.InvokeAsync(() => { });
		}
	}
}
