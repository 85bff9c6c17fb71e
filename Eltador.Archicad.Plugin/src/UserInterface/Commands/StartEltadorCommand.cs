/*
 * Command that starts the renderer or, once it runs, updates it. Execution first asks the host for
 * the current sight and turns a camera error into a user-facing warning and any other error into
 * an internal exception. Only on success does it start the renderer. Title and help text switch
 * between start and update wording as the renderer's running state changes, and the enabled state
 * follows whether a document is active.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Localization;
using Exception = System.Exception;

namespace Eltador.Archicad.Plugin.UserInterface.Commands;

public class StartEltadorCommand : CommandDefinition
{
    private readonly IHostApi _hostApi;
    private readonly CurrentRenderingStateProvider _renderingStateProvider;
    private readonly IArchicadRenderingSync _renderingSync;

    public StartEltadorCommand(
        IHostApi hostApi,
        IArchicadDocuments documents,
        CurrentRenderingStateProvider renderingStateProvider,
        IArchicadRenderingSync renderingSync)
    {
        _hostApi = hostApi;
        _renderingStateProvider = renderingStateProvider;
        _renderingSync = renderingSync;
        Prompt = Localization.Archicad.Start_OrUpdate_HelpText;

        UpdateTexts();

        IconName = IconFilename.EltadorStart.LightModeFilename;
        // Starts enabled. After that, UpdateEnabledState ties the state to having an active
        // document, but only once the active document first changes.
        IsEnabled = true;
        // UpdateTexts runs on every state change, but CommandChanged is raised only when the title
        // or help text actually changed, for example when IsRunning flips.
        _renderingStateProvider.CurrentStateChanged += (_, args) =>
        {
            if (UpdateTexts()) RaiseCommandChanged();
        };
        documents.ActiveDocumentChanging += (_, _) => UpdateEnabledState(documents);
    }

    public override async Task ExecuteAsync()
    {
        // Must succeed before the renderer is started. Either error path below throws, so
        // RequestStartRendererAsync is skipped.
        var errorCode = _hostApi.ACWAPI_PinSight();
        // The camera error becomes a Warning with a headline and a title.
        // ArchicadUiDefinition.Execute shows it as a warning box, not an error.
        if (errorCode == HostApiErrCode.API_ERR_CAMERA)
        {
            throw new ArchicadCommandException(
                Localization.Archicad.Start_Select3DView_Body,
                Localization.Commands.Shared_GenericError_Title,
                Localization.Commands.Start_Title,
                ArchicadCommandException.ErrorLevel.Warning);
        }
        else if (errorCode != HostApiErrCode.NoError)
        {
            // Any other host error is reported with its code and the call name. Execute shows it
            // in the generic error box.
            throw new ArchicadInternalException(errorCode, nameof(IHostApi.ACWAPI_PinSight));
        }

        // Awaited, so a failure to start the renderer faults this task and reaches the error
        // handler in Execute.
        await _renderingSync.RequestStartRendererAsync();
    }

    /// <summary>
    /// Returns true only when the title or help text changed. The constructor ignores the result,
    /// and the state change handler uses it to avoid redundant refreshes.
    /// </summary>
    protected bool UpdateTexts()
    {
        var title = Title;
        var helpText = HelpText;
        
        if (_renderingStateProvider.CurrentState.IsRunning)
        {
            Title = Localization.Commands.Start_Update_Title;
            HelpText = Localization.Commands.Start_Update_HelpText;
        }
        else
        {
            Title = Localization.Commands.Start_Title;
            HelpText = Localization.Commands.Start_HelpText;
        }

        return title != Title || helpText != HelpText;
    }
}
