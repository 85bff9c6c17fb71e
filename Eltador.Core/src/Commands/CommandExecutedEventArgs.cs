/*
 * Carries the executed command object and an optional name override, which is null when omitted,
 * to CommandExecuted subscribers.
 */
using System;

namespace Eltador.Commands
{
    public class CommandExecutedEventArgs : EventArgs
    {
        public object Command { get; }
        public string NameOverride { get; }

        public CommandExecutedEventArgs(object command, string nameOverride = null)
        {
            Command = command;
            NameOverride = nameOverride;
        }
    }
}
