/*
 * Raises a single static CommandExecuted event shared by every observer, always with a null
 * sender. Instances report themselves as the command, while the internal overload reports any
 * ICommand.
 */
using System;

namespace Eltador.Commands
{
    public abstract class CommandObserver
    {
        public static event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        protected void OnCommandExecuted(string nameOverride = null)
        {
            CommandExecuted?.Invoke(null, new CommandExecutedEventArgs(this, nameOverride));
        }

        internal static void OnCommandExecuted(ICommand command)
        {
            CommandExecuted?.Invoke(null, new CommandExecutedEventArgs(command));
        }
    }
}
