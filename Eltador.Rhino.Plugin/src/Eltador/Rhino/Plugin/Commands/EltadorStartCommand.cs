/*
 * Starts the renderer when the current rendering state is not running; otherwise asks the running
 * session to export the whole active document again.
 */
namespace Eltador.Rhino.Plugin.Commands;

using System.Threading.Tasks;
using global::Rhino;
using global::Rhino.Commands;
using Rendering;

public class EltadorStartCommand : EltadorCommonCommand
{
    private readonly RhinoRenderingSync _renderingSync;
    private readonly CurrentRenderingStateProvider _renderingStateProvider;

    public EltadorStartCommand(RhinoRenderingSync renderingSync, CurrentRenderingStateProvider renderingStateProvider)
    {
        _renderingSync = renderingSync;
        _renderingStateProvider = renderingStateProvider;
    }

    protected override Task RunCoreAsync(RhinoDoc doc, RunMode mode)
    {
        RenderingState state = _renderingStateProvider.CurrentState;

        // Session is read only on the branch where IsRunning is true.
        return !state.IsRunning
            ? _renderingSync.RequestStartRendererAsync()
            : state.Session.ExecuteFullExportOnActiveDocumentAsync();
    }

    public override string EnglishName => nameof(EltadorStartCommand);
}
