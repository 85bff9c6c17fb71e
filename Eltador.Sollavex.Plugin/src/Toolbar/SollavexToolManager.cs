/*
 * Builds a lookup of tool definitions from the Unity container, keyed by each tool's command id.
 * It exposes the tool ids in registration order, along with execute methods that log exceptions
 * instead of passing them on. When a mode command reports a property change, the owning tool id is
 * queued and the single-tick timer is restarted for 100 ms. A burst of changes therefore collapses
 * into one TriggerRefresh per tool. On the tick the queue is swapped out, and only tools that have
 * modes are raised. Dispose removes the handlers and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Eltador.Sollavex.Plugin.Commands;
using Eltador.Sollavex.Plugin.Timers;
using Unity;
using ICommand = Eltador.Sollavex.Plugin.Commands.ICommand;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    public sealed class SollavexToolManager : Disposable
    {
        private readonly ILogger _logger;
        private readonly ISingleTickTimer _timer;
        private static readonly TimeSpan DefaultTimerInterval = TimeSpan.FromMilliseconds(100);

        private readonly Guid[] _toolIds;
        private readonly IReadOnlyDictionary<Guid, SollavexToolDefinition> _tools;

        /// <summary>
        /// Tool ids waiting for a refresh. Being a set, several changes to one tool queue it only
        /// once.
        /// </summary>
        private HashSet<Guid> _toolUpdates = new HashSet<Guid>();

        public SollavexToolManager(IUnityContainer unityContainer, ISingleTickTimer timer, ILogger logger)
        {
            _logger = logger;
            _timer = timer;
            
            _tools = MaterializeTools(unityContainer);
            // Order comes from the registration dictionary, not from the order the container
            // resolves definitions in.
            _toolIds = SollavexToolsRegistration.ToolIds.ToArray();
            
            RegisterEvents();
        }
        
        private static IReadOnlyDictionary<Guid, SollavexToolDefinition> MaterializeTools(IUnityContainer unityContainer)
        {
            // ToDictionary throws ArgumentException if two definitions share a command id.
            var uiCommandsRed = unityContainer.ResolveAll<SollavexToolDefinition>()
                                              .ToDictionary(def => def.Command.Id, def => def);

            return new ReadOnlyDictionary<Guid, SollavexToolDefinition>(uiCommandsRed);
        }

        private void RegisterEvents()
        {
            _timer.Tick += Timer_OnTick;

            // Only mode commands are watched. A tool's own command raising PropertyChanged queues
            // nothing.
            var commandToolDefinitions = _tools.SelectMany(t => t.Value.Modes);

            foreach (var toolDefinition in commandToolDefinitions)
            {
                toolDefinition.Command.PropertyChanged += RefreshTool;
            }
        }

        private void UnregisterEvents()
        {
            _timer.Tick -= Timer_OnTick;

            var commandToolDefinitions = _tools.SelectMany(t => t.Value.Modes);

            foreach (var toolDefinition in commandToolDefinitions)
            {
                toolDefinition.Command.PropertyChanged -= RefreshTool;
            }
        }

        private void RefreshTool(object sender, PropertyChangedEventArgs args)
        {
            var command = (ICommand)sender;
            // Finds the first tool that lists this command as a mode. First throws
            // InvalidOperationException if no tool does. If a command is a mode of several tools,
            // only the first one found is refreshed.
            var toolId = _tools.Where(toolKvp => toolKvp.Value.HasMode(command.Id))
                               .Select(toolKvp => toolKvp.Value.Command.Id)
                               .First();

            // Each change pushes the tick 100 ms further out. Changes at 0, 40 and 80 ms give one
            // tick at about 180 ms.
            _timer.Restart(DefaultTimerInterval);
            _toolUpdates.Add(toolId);
        }

        #region Public Members

        /// <summary>
        /// Called to update properties
        /// </summary>
        public event Action<Guid> TriggerRefresh;

        /// <summary>
        /// Returns the cached array itself, not a copy.
        /// </summary>
        public Guid[] GetToolIds()
        {
            return _toolIds;
        }

        public SollavexToolDefinition GetTool(Guid toolId)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that was not resolved
            // from the container.
            return _tools[toolId];
        }

        public SollavexToolModeDefinition[] GetToolModes(Guid toolId)
        {
            return _tools[toolId].Modes;
        }

        public void ExecuteTool(Guid toolId)
        {
            var tool = GetTool(toolId);
            SafeExecute(tool);
        }

        public void ExecuteMode(Guid toolId, int groupId)
        {
            // groupId is used as an array position, not matched against a mode's Index. An
            // out-of-range value throws IndexOutOfRangeException.
            SollavexToolModeDefinition mode = GetToolModes(toolId)[groupId];
            SafeExecute(mode);
        }

        private void SafeExecute(SollavexToolDefinition toolDef)
        {
            SafeExecute(toolDef.Command);
        }

        private void SafeExecute(SollavexToolModeDefinition modeDef)
        {
            SafeExecute(modeDef.Command);
        }

        private void SafeExecute(ICommand command)
        {
            try
            {
                command.Execute();
            }
            catch (Exception exception)
            {
                // Any exception from a command is logged and swallowed, so it never reaches the
                // host caller.
                _logger.LogException(exception);
            }
        }

        #endregion Public Members

        private void Timer_OnTick(object sender, SingleTickTimerEventArgs e)
        {
            // The set is swapped before the loop, so ids queued while refresh handlers run go into
            // the new set and wait for the next tick.
            var updates = _toolUpdates;
            _toolUpdates = new HashSet<Guid>();
            
            foreach (var update in updates)
            {
                OnTriggerRefresh(update);
            }
        }

        private void OnTriggerRefresh(Guid toolId)
        {
            // Tools without modes get no refresh event even when queued.
            if (GetTool(toolId).HasModes)
            {
                TriggerRefresh?.Invoke(toolId);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the handlers before disposing the timer, so no tick arrives through a
            // disposed manager's handlers.
            UnregisterEvents();

            _timer.Dispose();
        }
    }
}
