/*
 * Opens the custom objects window whenever the CAD side raises its dialog request event. It hands
 * the shared view model to the window factory, then reports the command as executed to
 * CommandObserver listeners.
 */
using System;
using Eltador.Cad.CustomObjects;
using Eltador.Commands;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public class CustomObjectsCommand : CommandObserver
	{
		private readonly ICustomObjectsWindowFactory _windowFactory;
		private readonly CustomObjectsViewModel _customObjectsViewModel;

		public CustomObjectsCommand(ICadCustomObjects customObjects, CustomObjectsWindowFactory windowFactory,
			CustomObjectsViewModel customObjectsViewModel)
		{
			_windowFactory = windowFactory;
			_customObjectsViewModel = customObjectsViewModel;
			customObjects.OpenCustomObjectsDialogRequested += ExecuteCommand;
		}

		private void ExecuteCommand(object sender, EventArgs eventArgs)
		{
			_windowFactory.Open(_customObjectsViewModel);
			OnCommandExecuted(null);
		}
	}
}
