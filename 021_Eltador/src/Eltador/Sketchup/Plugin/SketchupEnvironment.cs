using Eltador.Core.Logging;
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
			// Captured in the constructor, which runs on the thread allowed to call the host API,
			// so later reads need no dispatch.
			_hostWindowHandle = windowHandles.ProcessMainWindowHandle;
			HostVersion = sketchup.Version;
		}

		public string HostName => "SketchUp";
		public string HostVersion { get; }

		public nint GetHostWindowHandle()
		{
			return _hostWindowHandle;
		}

		public event EventHandler BlockedApiAccessDetected;
		public event EventHandler ApiAccessAvailable;

		public Task ExecuteNopInApiContextAsync()
		{
			// An empty action completes only once the dispatcher runs it, so awaiting it waits for
			// the host API to become reachable.
			return _cadDispatcher.InvokeAsync(() => { });
		}
	}
}
