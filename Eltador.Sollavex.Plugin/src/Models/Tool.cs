/*
 * Bundles a command with its ordered mode commands and answers queries about which modes exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.Commands;

namespace Eltador.Sollavex.Plugin.Models;

public record Tool(ICommand Command, ToolMode[] Modes)
{
    /// <summary>
    /// Index is the zero-based position in modes: the first gets 0, the second 1.
    /// </summary>
    public Tool(ICommand command, IEnumerable<ICommand> modes) : this(command, modes.Select((mode, index) => new ToolMode(mode, index)).ToArray()) { }

    public bool HasModes => Modes.Any();

    public bool HasMode(Guid modeId) => Modes.Any(m => m.Command.Id == modeId);
}
