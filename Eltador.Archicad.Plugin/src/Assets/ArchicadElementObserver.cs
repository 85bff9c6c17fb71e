/*
 * Relays host element-change notifications into a .NET event. The constructor registers a native
 * callback. Each callback logs the element GUID and raises ElementChanged. The finalizer
 * unregisters the callback.
 */
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.Assets;

public interface IArchicadElementObserver
{
    event EventHandler<ElementChangedEventArgs> ElementChanged;
}

public class ArchicadElementObserver : IArchicadElementObserver
{
    private readonly IHostApi _hostApi;
    private readonly ILogger _logger;
    private HostApi.OnElementChangedMethod _onElementChangedMethod;

    public event EventHandler<ElementChangedEventArgs> ElementChanged;

    public ArchicadElementObserver(
        IHostApi hostApi,
        ILogger logger)
    {
        _hostApi = hostApi;
        _logger = logger;

        // The delegate is stored in a field so it stays reachable while the host holds a pointer
        // to it. A temporary delegate passed inline could be garbage-collected while the host
        // still calls it.
        _onElementChangedMethod = OnElementChanged;
        _hostApi.ACWAPI_RegisterElementObserver(_onElementChangedMethod);
    }

    /// <summary>
    /// This runs only when the garbage collector finalizes the object, so the host observer stays
    /// registered until then.
    /// </summary>
    ~ArchicadElementObserver() // Destructor
    {
        _hostApi.ACWAPI_UnregisterElementObserver();

        _onElementChangedMethod = null;
    }

    private void OnElementChanged(in Guid elementGuid)
    {
        _logger.LogDebug($"Trigger element update for {elementGuid}");

        ElementChanged?.Invoke(this, new ElementChangedEventArgs(elementGuid));
    }
}

public class ElementChangedEventArgs : EventArgs
{
    public Guid ElementGuid { get; }

    public ElementChangedEventArgs(Guid elementGuid)
    {
        ElementGuid = elementGuid;
    }
}
