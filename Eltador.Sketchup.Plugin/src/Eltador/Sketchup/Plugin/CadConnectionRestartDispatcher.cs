using System;
using System.Threading.Tasks;
using Eltador.Cad.Remote;

namespace Eltador.Sketchup.Plugin
{
	/// <summary>
	/// Restarts of the renderer connection run on SketchUp's Ruby thread, like the first start.
	/// </summary>
	public class CadConnectionRestartDispatcher : ICadConnectionRestartDispatcher
	{
		private readonly ICadDispatcher _dispatcher;

		public CadConnectionRestartDispatcher(ICadDispatcher dispatcher)
		{
			_dispatcher = dispatcher;
		}

		public Task<T> InvokeAsync<T>(Func<T> restartConnection) => _dispatcher.InvokeAsync(restartConnection);
	}
}
