using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RevitAboutDialog</c> opens the program versioning data window for this plugin.
/// </summary>
public class RevitAboutDialog : ICadAboutDialog
{
   public event EventHandler<AsyncEventArgs> OpenAboutDialogRequested;

   /// <summary>
   /// The about window opens only when a subscriber is attached to OpenAboutDialogRequested.
   /// </summary>
   public async Task RequestOpenAboutDialogAsync()
   {
      await OpenAboutDialogRequested.InvokeAsync( this, new AsyncEventArgs() );
   }
}
