/*
 * Toggles camera sync in the shared rendering state and prints the new setting to the Rhino
 * command line.
 */
namespace Eltador.Rhino.Plugin.Commands;

using Plugin.Rendering;
using global::Rhino;
using global::Rhino.Commands;

public class EltadorEnableOrDisableCameraSyncCommand : BaseCommand
{
    private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;

    public EltadorEnableOrDisableCameraSyncCommand(CurrentRenderingStateProvider currentRenderingStateProvider)
    {
        _currentRenderingStateProvider = currentRenderingStateProvider;
    }

    public override string EnglishName => nameof(EltadorEnableOrDisableCameraSyncCommand);

    protected override Result RunCore(RhinoDoc doc, RunMode mode)
    {
        RenderingState state = _currentRenderingStateProvider.CurrentState;
        // The state is replaced by a modified copy instead of being changed in place, so the
        // toggle counts only once the copy is stored back through the provider.
        RenderingState newState = state with
        {
            IsCameraSyncEnabled = !state.IsCameraSyncEnabled
        };
        _currentRenderingStateProvider.CurrentState = newState;

        RhinoApp.WriteLine(
            string.Format(
                "{0}: {1}",
                Localization.Commands.CameraSync_Title,
                newState.IsCameraSyncEnabled));

        return Result.Success;
    }
}
