/*
 * Asks for the modes of the tool ToolId; ResultToolModes stays null until a handler sets it.
 */
namespace Eltador.Sollavex.Plugin.Models;

public class ToolModesRequestedEventArgs : EventArgs
{
    public ToolModesRequestedEventArgs(Guid toolId)
    {
        ToolId = toolId;
    }
    
    public Guid ToolId { get; }
    
    public ToolMode[] ResultToolModes { get; set; }
}
