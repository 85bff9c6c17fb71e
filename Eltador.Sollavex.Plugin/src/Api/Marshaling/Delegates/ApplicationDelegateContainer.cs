/*
 * Bundles four parameterless event handlers (shutdown, after pending updates, edit and document
 * post-refresh) into one immutable value that is set once through the constructor.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling.Delegates;
public readonly struct ApplicationDelegateContainer
{
    /// <summary>
    /// The fields are readonly and assigned only in the constructor, so a default instance holds
    /// null for every handler.
    /// </summary>
    public readonly ParameterlessEventHandler OnApplicationShutdown;
    public readonly ParameterlessEventHandler OnAfterPendingUpdates;
    public readonly ParameterlessEventHandler OnEdit;
    public readonly ParameterlessEventHandler OnDocPostRefreshed;

    public ApplicationDelegateContainer(ParameterlessEventHandler onApplicationShutdown,
        ParameterlessEventHandler onAfterPendingUpdates, ParameterlessEventHandler onEdit,
        ParameterlessEventHandler onDocPostRefreshed)
    {
        OnApplicationShutdown = onApplicationShutdown;
        OnAfterPendingUpdates = onAfterPendingUpdates;
        OnEdit = onEdit;
        OnDocPostRefreshed = onDocPostRefreshed;
    }
}
