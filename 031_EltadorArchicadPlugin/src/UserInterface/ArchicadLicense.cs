using Eltador.Async;
using Eltador.Cad;

namespace Eltador.Archicad.Plugin.UserInterface;

public class ArchicadLicense : ICadLicense
{
    /// <summary>
    /// Raised by the buy command; a subscriber opens the store page.
    /// </summary>
    public event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;

    /// <summary>
    /// Raised by the user area command; a subscriber opens the account page.
    /// </summary>
    public event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;

    /// <inheritdoc />
    public async Task RequestOpenEltadorStoreAsync()
    {
        // The buy command awaits this, so handler exceptions reach the command's error handling.
        await OpenEltadorStoreRequested.InvokeAsync(this, new AsyncEventArgs());
    }

    /// <inheritdoc />
    public async Task RequestOpenUserAreaAsync()
    {
        await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
