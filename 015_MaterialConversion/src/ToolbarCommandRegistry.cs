/*
 * Keeps every ToolbarCommand resolved from the Unity container, keyed by its command Id, runs
 * commands and modes on request, and reports changes in mode state. A property change on any mode
 * command adds the owning command's Id to a pending set and sets the timer interval to 100 ms.
 * When the timer fires, the set is swapped out and ModeRequested is raised once per Id whose
 * command has modes, so several changes yield one event per command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Unity;

namespace MaterialConversion
{
    public sealed class ToolbarCommandRegistry : DisposableBase
    {
        private static readonly TimeSpan RefreshDelay = TimeSpan.FromMilliseconds(100);

        private readonly Logger logger;
        private readonly ITimerSource timer;
        private readonly Guid[] commandIds;
        private readonly IReadOnlyDictionary<Guid, ToolbarCommand> commands;
        private Action<Guid> modeRequested;
        private HashSet<Guid> pendingCommandIds = new HashSet<Guid>();

        public ToolbarCommandRegistry(IUnityContainer container,
            ITimerSource timer, Logger logger)
        {
            this.logger = logger;
            this.timer = timer;
            // ToDictionary throws if two resolved commands share an Id, so each Id must be
            // registered only once.
            this.commands = ResolveCommands(container);
            // GetCommandIds returns this copy of the registrar's list, not the keys of the
            // resolved commands.
            this.commandIds = SharedServicesRegistrar.ToolbarCommandIds.ToArray();
            this.SubscribeToModes();

            this.timer.Elapsed += this.OnTimerElapsed;
        }

        private static IReadOnlyDictionary<Guid, ToolbarCommand> ResolveCommands(IUnityContainer container)
        {
            var x = container.ResolveAll<ToolbarCommand>();

            return new ReadOnlyDictionary<Guid, ToolbarCommand>(x.ToDictionary(toolbarCommand => toolbarCommand.Command.Id,
                toolbarCommand => toolbarCommand));
        }

        private void SubscribeToModes()
        {
            foreach (var entry in this.commands)
            {
                foreach (var mode in entry.Value.Modes)
                {
                    this.SubscribeToMode(entry.Key, mode);
                }
            }
        }

        private void SubscribeToMode(Guid commandId, ToolbarCommandMode mode)
        {
            mode.Command.PropertyChanged += (sender, e) =>
            {
                this.timer.SetInterval(RefreshDelay);
                // The set keeps one entry per command, however many of its modes change before the
                // timer fires.
                var x = this.pendingCommandIds.Add(commandId);
            };
        }

        public Guid[] GetCommandIds() => this.commandIds;

        /// <summary>
        /// An unknown Id makes the dictionary indexer throw KeyNotFoundException. GetModes,
        /// ExecuteCommand and ExecuteMode all pass this on to the caller.
        /// </summary>
        public ToolbarCommand GetCommand(Guid commandId) => this.commands[commandId];

        public ToolbarCommandMode[] GetModes(Guid commandId) =>
            this.commands[commandId].Modes;

        public void ExecuteCommand(Guid commandId)
        {
            var x = this.GetCommand(commandId);
            this.Execute(x);
        }

        public void ExecuteMode(Guid commandId, Int32 modeIndex)
        {
            // modeIndex is a position in the Modes array and must be below its length. A bad index
            // throws here, outside the catch in Execute.
            var x = this.GetModes(commandId)[modeIndex];
            this.Execute(x);
        }

        private void Execute(ToolbarCommand toolbarCommand) =>
            this.Execute(toolbarCommand.Command);

        private void Execute(ToolbarCommandMode mode) =>
            this.Execute(mode.Command);

        /// <summary>
        /// Any exception from a command is reported through ExceptionReporter and swallowed, so a
        /// failing command never reaches the caller.
        /// </summary>
        private void Execute(IToolCommand command)
        {
            try
            {
                command.Execute();
            }
            catch (Exception x)
            {
                ExceptionReporter.Report(this.logger, x);
            }
        }

        private void OnTimerElapsed(Object sender, RefreshEventArgs e)
        {
            // Swapping in a new set before iterating means Ids added while events are raised go to
            // the next tick instead of changing the set being read.
            var x = this.pendingCommandIds;
            this.pendingCommandIds = new HashSet<Guid>();

            foreach (var y in x)
            {
                this.RaiseModeRequested(y);
            }
        }

        private void RaiseModeRequested(Guid commandId)
        {
            if (this.GetCommand(commandId).HasModes)
            {
                this.modeRequested?.Invoke(commandId);
            }
        }

        /// <summary>
        /// Handlers are added and removed in a compare-and-swap loop. If another thread changed the
        /// delegate between the read and the exchange, the loop retries with the newer value, so a
        /// concurrent add or remove is not lost.
        /// </summary>
        public event Action<Guid> ModeRequested
        {
            add
            {
                var original = this.modeRequested;
                Action<Guid> assumed;

                do
                {
                    assumed = original;
                    var newValue = (Action<Guid>)Delegate.Combine(assumed, value);
                    original = Interlocked.CompareExchange(ref this.modeRequested, newValue, assumed);

                } while (original != assumed);
            }
            remove
            {
                var original = this.modeRequested;
                Action<Guid> assumed;

                do
                {
                    assumed = original;
                    var newValue = (Action<Guid>)Delegate.Remove(assumed, value);
                    original = Interlocked.CompareExchange(ref this.modeRequested, newValue, assumed);

                } while (original != assumed);
            }
        }

        /// <summary>
        /// The injected timer is disposed together with the registry.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            this.timer.Dispose();
        }
    }
}
