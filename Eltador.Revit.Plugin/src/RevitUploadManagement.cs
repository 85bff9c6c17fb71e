/*
 * Turns a request to open the upload management dialog into an asynchronous event, awaiting
 * whichever handlers subscribed to OpenUploadManagementDialogRequested.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin;

public class RevitUploadManagement : ICadUploadManagement
{
	public event EventHandler<AsyncEventArgs> OpenUploadManagementDialogRequested;

	public async Task RequestOpenUploadManagementDialogAsync()
	{
		await EventHandlerExtensions.InvokeAsync(OpenUploadManagementDialogRequested, (object)this, new AsyncEventArgs());
	}
}
