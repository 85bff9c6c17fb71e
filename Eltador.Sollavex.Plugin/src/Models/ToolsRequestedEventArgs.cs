/*
 * A handler fills ResultTools; it is null until one does.
 */
namespace Eltador.Sollavex.Plugin.Models;

public class ToolsRequestedEventArgs : EventArgs
{
    public Tool[] ResultTools { get; set; }
}
