/*
 * Contract for live update state: a requested flag, enforced mode started and stopped explicitly,
 * and a set of blocking reasons that can be added, removed, cleared or queried. Property changes
 * are raised through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Eltador.WorldTransfer
{
    public interface ILiveUpdatesState : INotifyPropertyChanged
    {
        bool LiveUpdatesEnabled { get; }

        bool AreLiveUpdatesRequested { get; set; }

        bool AreLiveUpdateChangesPossible { get; }

        bool AreLiveUpdatesEnforced { get; }

        bool AreLiveUpdatesBlockedByCad { get; set; }

        void AddBlockingReason(LiveUpdateBlockingReason reason);

        void RemoveBlockingReason(LiveUpdateBlockingReason reason);

        void ClearBlockingReasons();

        bool IsBlockingReason(LiveUpdateBlockingReason reason);

        void StartEnforcedLiveUpdates();

        void StopEnforcedLiveUpdates();
    }
}
