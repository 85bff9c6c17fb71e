/*
 * Tracks whether live updates run by combining a request flag, a set of blocking reasons and an
 * enforced mode into two derived values. Live updates are enabled when they are enforced, or when
 * no reason blocks them and they are requested. Changes are possible only when nothing blocks them
 * and they are not enforced. Each mutation that can move these derived values goes through
 * InvokeWithPropertyChangeHandling, which raises a notification for a derived property only when
 * its value actually flipped. Blocking and enforcing exclude each other, and each of the two entry
 * points throws if the other state is active.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Eltador.WorldTransfer
{
    public class LiveUpdatesState : ObservableObject, ILiveUpdatesState
    {
        /// <summary>
        /// Used as a set, since only the keys matter. TryAdd makes a repeated reason a no-op, so a
        /// single RemoveBlockingReason call clears it.
        /// </summary>
        private readonly ConcurrentDictionary<LiveUpdateBlockingReason, bool> _reasons = [];
        /// <summary>
        /// Requested by default, so with no blocking reasons live updates start out enabled.
        /// </summary>
        private bool _areLiveUpdatesRequested = true;
        private bool _areLiveUpdatesEnforced;
        private bool _areLiveUpdatesBlockedByCad;

        private bool _areLiveUpdatesPossible => _reasons.IsEmpty;

        public bool LiveUpdatesEnabled => AreLiveUpdatesEnforced || (_areLiveUpdatesPossible && AreLiveUpdatesRequested);
        public bool AreLiveUpdateChangesPossible => !AreLiveUpdatesEnforced && _areLiveUpdatesPossible;

        public bool AreLiveUpdatesRequested
        {
            get => _areLiveUpdatesRequested;
            set => InvokeWithPropertyChangeHandling(() => SetProperty(ref _areLiveUpdatesRequested, value));
        }

        public bool AreLiveUpdatesEnforced
        {
            get => _areLiveUpdatesEnforced;
            private set => InvokeWithPropertyChangeHandling(() => SetProperty(ref _areLiveUpdatesEnforced, value));
        }

        public bool AreLiveUpdatesBlockedByCad
        {
            get => _areLiveUpdatesBlockedByCad;
            // This flag feeds neither derived property, so it is set without the
            // change-notification wrapper.
            set => SetProperty(ref _areLiveUpdatesBlockedByCad, value);
        }

        public void AddBlockingReason(LiveUpdateBlockingReason reason)
        {
            if (_areLiveUpdatesEnforced)
            {
                throw new InvalidOperationException("Live updates cannot be blocked while there are being enforced.");
            }

            // Example: while live updates are requested and unblocked, adding the first reason
            // turns both LiveUpdatesEnabled and AreLiveUpdateChangesPossible from true to false,
            // so both notifications fire. A second reason changes neither value and raises
            // nothing.
            InvokeWithPropertyChangeHandling(() => _reasons.TryAdd(reason, true));
        }

        public void RemoveBlockingReason(LiveUpdateBlockingReason reason)
        {
            // Removing a reason that is not present changes nothing and raises no notification.
            InvokeWithPropertyChangeHandling(() => _reasons.TryRemove(reason, out _));
        }

        public void ClearBlockingReasons()
        {
            InvokeWithPropertyChangeHandling(() => _reasons.Clear());
        }

        public bool IsBlockingReason(LiveUpdateBlockingReason reason)
        {
            return _reasons.ContainsKey(reason);
        }

        public void StartEnforcedLiveUpdates()
        {
            if (!_areLiveUpdatesPossible)
            {
                throw new InvalidOperationException("Live updates cannot be enforced while there are blocked.");
            }

            AreLiveUpdatesEnforced = true;
        }

        public void StopEnforcedLiveUpdates()
        {
            // No check is needed here. No reason can be added while enforcement is on, so
            // afterwards LiveUpdatesEnabled falls back to the request flag.
            AreLiveUpdatesEnforced = false;
        }

        private void InvokeWithPropertyChangeHandling(Action operation)
        {
            // Snapshots both derived values before the operation, so the comparisons afterwards
            // catch only real transitions.
            var currentCanChangeLiveUpdates = AreLiveUpdateChangesPossible;
            var currentLiveUpdatesEnabled = LiveUpdatesEnabled;

            operation();

            if (currentCanChangeLiveUpdates != AreLiveUpdateChangesPossible)
            {
                RaisePropertyChanged(nameof(AreLiveUpdateChangesPossible));
            }

            if (currentLiveUpdatesEnabled != LiveUpdatesEnabled)
            {
                RaisePropertyChanged(nameof(LiveUpdatesEnabled));
            }
        }
    }
}
