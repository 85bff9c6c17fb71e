/*
 * Holds the current rendering state and raises CurrentStateChanged with the new value whenever a
 * different state is assigned.
 */
using System;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class CurrentRenderingStateProvider
	{
		public event EventHandler<RenderingState> CurrentStateChanged;

		private RenderingState _currentState = new RenderingState();

		public RenderingState CurrentState
		{
			get { return _currentState; }
			set
			{
				if (value == _currentState) return;
				_currentState = value;
				CurrentStateChanged?.Invoke(this, value);
			}
		}
	}
}
