using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RevitUploadManagement</c> opens a window with which materials, assets, etc can be uploaded to the Eltador
///    server.
/// </summary>
public class RevitUploadManagement : ICadUploadManagement
{
   public event EventHandler<AsyncEventArgs> OpenUploadManagementDialogRequested;

   /// <summary>
   /// Forwards the request to the handler of OpenUploadManagementDialogRequested and waits for it
   /// to finish.
   /// </summary>
   public async Task RequestOpenUploadManagementDialogAsync()
   {
      await OpenUploadManagementDialogRequested.InvokeAsync( this, new AsyncEventArgs() );
   }
}
