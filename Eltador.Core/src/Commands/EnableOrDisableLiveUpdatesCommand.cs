/*
 * Offers a checkable command that toggles the live-updates request. SetAvailability runs on the
 * Eltador instance's start and stop events, on any live-updates state change, and once during
 * construction after those subscriptions are made. It enables the command only when the instance
 * is running, changes are possible and the host is not blocked, and then checks it if live updates
 * are requested. Otherwise it disables and unchecks the command, with help text chosen by whether
 * live updates are enforced. The Executor flips the request flag but throws when changes are not
 * possible.
 */
using System;
using System.ComponentModel;
using Eltador.Localization;
using Eltador.RendererApi;
using Eltador.WorldTransfer;

namespace Eltador.Commands
{
    using Commands = Eltador.Localization.Commands;

    public class EnableOrDisableLiveUpdatesCommand : Command<EnableOrDisableLiveUpdatesCommand.Executor>
    {
        private readonly IEltadorInstance _instance;
        private readonly ILiveUpdatesState _liveUpdatesState;

        public EnableOrDisableLiveUpdatesCommand(IEltadorInstance instance, ILiveUpdatesState liveUpdatesState)
        {
            _instance = instance;
            _liveUpdatesState = liveUpdatesState;
            Title = Commands.LiveUpdates_Title;
            IconName = "live_updates.png";

            _instance.AddStartedWeakEventHandler(SetAvailability);
            _instance.AddStoppedWeakEventHandler(SetAvailability);
            PropertyChangedEventManager.AddHandler(_liveUpdatesState, SetAvailability, string.Empty);

            SetAvailability(this, EventArgs.Empty);
        }

        protected sealed override void SetAvailability(object sender, EventArgs args)
        {
            // All three conditions must hold to enable the command. IsHostBlocked is inherited,
            // while the instance and the state come from the constructor.
            if (_instance.IsRunning && _liveUpdatesState.AreLiveUpdateChangesPossible && !IsHostBlocked)
            {
                IsEnabled = true;

                if (_liveUpdatesState.AreLiveUpdatesRequested)
                {
                    HelpText = Commands.LiveUpdates_Disable_HelpText;
                    IsChecked = true;
                }
                else
                {
                    HelpText = Commands.LiveUpdates_Enable_HelpText;
                    IsChecked = false;
                }                
            }
            else
            {
                // When live updates are enforced, the asset-placement message explains why the
                // toggle is off. The check mark is cleared even if live updates were requested.
                HelpText = _liveUpdatesState.AreLiveUpdatesEnforced ? Commands.LiveUpdates_On_AssetPlacement : Commands.LiveUpdates_HelpText;
                IsEnabled = false;
                IsChecked = false;
            }
        }

        public class Executor : CommandExecutor
        {
            private readonly ILiveUpdatesState _liveUpdatesState;

            public Executor(ILiveUpdatesState liveUpdatesState)
            {
                _liveUpdatesState = liveUpdatesState;
            }
            
            public override void Execute()
            {
                // Only the possibility flag is checked here, not whether the instance is running.
                if (!_liveUpdatesState.AreLiveUpdateChangesPossible)
                {
                    throw new CommandExecutionException(nameof(EnableOrDisableLiveUpdatesCommand), Commands.LiveUpdates_On_AssetPlacement);
                }

                _liveUpdatesState.AreLiveUpdatesRequested = !_liveUpdatesState.AreLiveUpdatesRequested;
            }
        }
    }
}
