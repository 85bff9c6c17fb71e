using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RevitSettings</c> opens a dialog in which users can change the plugin's settings.
/// </summary>
public class RevitSettings : ICadSettings
{
   public event EventHandler<AsyncEventArgs> OpenGeneralSettingsDialogRequested;

   /// <summary>
   /// Awaits the settings handler, so errors it raises reach the caller of this method.
   /// </summary>
   public async Task RequestOpenGeneralSettingsDialogAsync()
   {
      await OpenGeneralSettingsDialogRequested.InvokeAsync( this, new AsyncEventArgs() );
   }
}
