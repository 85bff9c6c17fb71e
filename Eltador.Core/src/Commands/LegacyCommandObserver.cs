/*
 * Raises a static event whenever a legacy command reports that it ran, carrying the command name
 * and whether it is active.
 */
using System;

namespace Eltador.Commands
{
    public sealed class LegacyCommandExecutedEventArgs : EventArgs
    {
        public string CommandName { get; }
        public bool IsActive { get; }

        public LegacyCommandExecutedEventArgs(string commandName, bool isActive)
        {
            CommandName = commandName;
            IsActive = isActive;
        }
    }

    public static class LegacyCommandObserver
    {
        public static event EventHandler<LegacyCommandExecutedEventArgs> LegacyCommandExecuted;

        public static void OnCommandExecuted<TCommand>(bool isActive, string nameOverride = null)
        {
            // The name defaults to the type name, e.g. "EnableOrDisableHmdCommand". The sender is
            // null, and nothing happens when there are no subscribers.
            LegacyCommandExecuted?.Invoke(null, new LegacyCommandExecutedEventArgs(nameOverride ?? typeof(TCommand).Name, isActive));
        }
    }
}
