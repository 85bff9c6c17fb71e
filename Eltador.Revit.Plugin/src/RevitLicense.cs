/*
 * Turns the two license requests, opening the store and opening the user area, into separate
 * events raised through InvokeAsync. Each request completes when its InvokeAsync task does.
 */
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    public class RevitLicense : ICadLicense
    {
        public event EventHandler<AsyncEventArgs> OpenEltadorStoreRequested;
        public event EventHandler<AsyncEventArgs> OpenUserAreaRequested;
        
        public async Task RequestOpenEltadorStoreAsync()
        {
            await OpenEltadorStoreRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public async Task RequestOpenUserAreaAsync()
        {
            await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
