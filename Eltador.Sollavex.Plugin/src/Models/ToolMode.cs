/*
 * Pairs a command with an integer index, which Tool's constructor fills with positions.
 */
using Eltador.Sollavex.Plugin.Commands;

namespace Eltador.Sollavex.Plugin.Models;

public record ToolMode(ICommand Command, int Index);
