/*
 * Drives a toolbar dropdown for tessellation quality. It lists four localized entries, starts at
 * Medium, and writes each pick into the shared rendering state held by
 * ICurrentRenderingStateProvider. A pick is applied through the CAD dispatcher, so the state
 * update runs inside the dispatched call rather than on the caller's thread.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.Sollavex.Plugin.Toolbar;

namespace Eltador.Sollavex.Plugin.Commands;

public class SelectTessellationQualityCommand : BaseCommand
{
    private readonly ICurrentRenderingStateProvider _currentRenderingStateProvider;

    private readonly ISollavexCadDispatcher _dispatcher;

    public SelectTessellationQualityCommand(ICurrentRenderingStateProvider currentRenderingStateProvider,
        ISollavexCadDispatcher dispatcher, ILogger logger) : base(SollavexToolIds.SelectTessellationQualityCommandId, "Eltador_SelectTessellationQuality", CommandType.Dropdown, logger)
    {
        _currentRenderingStateProvider = currentRenderingStateProvider;
        _dispatcher = dispatcher;

        IsEnabled = true;
        Title = Localization.Sollavex.ExportQuality_Dropdown_Title;
        HelpText = Localization.Sollavex.ExportQuality_Dropdown_HelpText;
        IconName = string.Empty;

        DropDownMenuItems =
        [
            Localization.Sollavex.ExportQuality_Dropdown_0,
            Localization.Sollavex.ExportQuality_Dropdown_1,
            Localization.Sollavex.ExportQuality_Dropdown_2,
            Localization.Sollavex.ExportQuality_Dropdown_3
        ];
        
        // Sets the initial selection and rendering state; this runs directly in the constructor,
        // not through the dispatcher.
        UpdateSelection(TessellationQuality.Medium);
    }

    protected override async Task ExecuteAsync(ToolExecutedEventArgs args)
    {
        await _dispatcher.InvokeOnAnyDocumentAsync(InternalAction, Threading.DispatchSource.Internal);
        
        return;

        void InternalAction()
        {
            // The cast throws InvalidCastException if the tool is executed with any other argument
            // type.
            var toolModeEventArgs = (ToolModeExecutedEventArgs)args;
            
            // The menu index is taken as the enum's numeric value, so the item order above must
            // match the TessellationQuality values.
            UpdateSelection((TessellationQuality)(int)toolModeEventArgs.DropDownMenuSelection);
        }
    }

    private void UpdateSelection(TessellationQuality tessellationQuality)
    {
        DropDownMenuSelection = (ulong)tessellationQuality;

        // The with expression builds a new state that differs only in TessellationQuality, so the
        // other fields of the current state are kept.
        _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
        {
            TessellationQuality = (TessellationQuality)DropDownMenuSelection
        };
    }
}
