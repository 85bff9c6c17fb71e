/*
 * Event data holding one Guid, set at construction and read-only afterwards.
 */
using System;

namespace Eltador.Sollavex.Plugin.Models;

public class ToolExecutedEventArgs : EventArgs
{
    public Guid ToolId { get; }

    public ToolExecutedEventArgs(Guid toolId)
    {
        ToolId = toolId;
    }
}
