using System;
using System.Threading.Tasks;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Threading;

namespace Eltador.Sketchup.Plugin
{
	/// <summary>
	/// Runs work on SketchUp's Ruby thread, the only one that may call the SketchUp API: work from that
	/// thread runs at once, work from other threads (the renderer connection) waits for the next tick of a
	/// SketchUp timer.
	/// </summary>
	public class CadDispatcher : Threading.CadDispatcher, ICadDispatcher
	{
		private readonly int _sketchupThreadId = Environment.CurrentManagedThreadId;

		public CadDispatcher(ILogger logger, ISketchup sketchup)
			: base(new InlineDispatcher(), DispatchMode.Manual, new DispatchQueue(), logger)
		{
			sketchup.RegisterTimer(Dispatch, TimeSpan.FromSeconds(0.05));
		}

		public bool CheckAccess() => Environment.CurrentManagedThreadId == _sketchupThreadId;

		public Task InvokeAsync(Action action) => InvokeAsync(action, DispatchSource.External);

		public Task<T> InvokeAsync<T>(Func<T> action) => InvokeAsync(action, DispatchSource.External);

		protected override void Stage(IGuardedAction guardedAction)
		{
			base.Stage(guardedAction);
			if (CheckAccess())
			{
				Dispatch();
			}
		}

		/// <summary>
		/// Dispatch already runs on SketchUp's thread, so completions run where they are raised.
		/// </summary>
		private sealed class InlineDispatcher : IOperatingSystemDispatcher
		{
			public void Invoke(Action action) => action();
		}
	}
}
