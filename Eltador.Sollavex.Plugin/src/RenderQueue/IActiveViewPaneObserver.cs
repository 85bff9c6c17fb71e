using System;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
	/// <summary>
	/// Provides an object that exposes events to report changes of Sollavex' active viewport observer.
	/// </summary>
	public interface IActiveViewPaneObserver
	{
		/// <summary>
		/// Adds an event handler for a single event that is raised when a multi view is exited.
		/// </summary>
		event EventHandler ExitMultiViewInWrongPane;

		/// <summary>
		/// Adds an event handler for a single event that is raised when a multi-view is entered.
		/// </summary>
		event EventHandler EnterMultiView;
	}
}
