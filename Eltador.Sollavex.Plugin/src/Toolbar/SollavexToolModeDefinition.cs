/*
 * An immutable pairing of a mode's position within its tool with the command it runs. The
 * marshaler copies both to native memory.
 */
using Eltador.Sollavex.Plugin.Commands;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    public sealed class SollavexToolModeDefinition
    {
        public SollavexToolModeDefinition(int index, ICommand command)
        {
            Index = index;
            Command = command;
        }

        public int Index { get; }

        public ICommand Command { get; }
    }
}
