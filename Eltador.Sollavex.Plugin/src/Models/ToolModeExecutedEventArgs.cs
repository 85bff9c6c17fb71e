/*
 * Carries a tool-mode click: the mode group, the newly and previously selected button ids, and the
 * dropdown index, which SelectTessellationQualityCommand casts straight to an enum value.
 */
namespace Eltador.Sollavex.Plugin.Models;

public class ToolModeExecutedEventArgs : ToolExecutedEventArgs
{
    public ToolModeExecutedEventArgs(Guid toolModeId, ulong modeGroupId, ulong newButtonId, ulong oldButtonId, ulong dropDownMenuSelection) : base(toolModeId)
    {
        ModeGroupId = modeGroupId;
        NewButtonId = newButtonId;
        OldButtonId = oldButtonId;
        DropDownMenuSelection = dropDownMenuSelection;
    }
    
    public ulong ModeGroupId { get; }
    
    public ulong NewButtonId { get; }

    public ulong OldButtonId { get; }
    
    public ulong DropDownMenuSelection { get; }
}
