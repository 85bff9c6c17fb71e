/*
 * Raises OpenFeedbackDialogRequested asynchronously when opening the feedback dialog is requested.
 */
using Eltador.Cad;
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin
{
	[UsedImplicitly]
	public class SketchupFeedbackDialog : ICadFeedbackDialog
	{
		public event EventHandler<AsyncEventArgs> OpenFeedbackDialogRequested;

		public async Task RequestOpenFeedbackDialogAsync()
		{
			await OpenFeedbackDialogRequested.InvokeAsync(this, new AsyncEventArgs());
		}
	}
}
