using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin.UserInterface;

/// <summary>
///    <c>RevitLicense</c> opens the Eltador licensing page.
/// </summary>
public class RevitLicense : ICadLicense
{
   /// <summary>
   /// The store and the user area are separate events, so each handler opens exactly one
   /// destination.
   /// </summary>
   public event EventHandler<AsyncEventArgs> OpenEltadorStoreRequested;

   public event EventHandler<AsyncEventArgs> OpenUserAreaRequested;

   /// <summary>
   /// The licence state the renderer side last reported; null until it has.
   /// </summary>
   public LicenseState LicenseState { get; private set; }

   public void ConfigureLicenseState(LicenseState licenseState)
   {
      LicenseState = licenseState;
   }

   /// <summary>
   /// Awaits the handler, so the caller resumes only after the store request has been handled.
   /// </summary>
   public async Task RequestOpenEltadorStoreAsync()
   {
      await OpenEltadorStoreRequested.InvokeAsync( this, new AsyncEventArgs() );
   }

   public async Task RequestOpenUserAreaAsync()
   {
      await OpenUserAreaRequested.InvokeAsync( this, new AsyncEventArgs() );
   }
}
