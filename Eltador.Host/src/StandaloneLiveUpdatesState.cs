using Eltador.WorldTransfer;

namespace Eltador.Host
{
    /// <summary>
    /// The world changes only through this host's own GUI, so live updates cannot be switched off:
    /// they stay requested and the switch is never offered. Blocking reasons (capture, video export)
    /// and enforcement work as in <see cref="LiveUpdatesState"/>.
    /// </summary>
    public class StandaloneLiveUpdatesState : LiveUpdatesState, ILiveUpdatesState
    {
        public new bool AreLiveUpdatesRequested
        {
            get => true;
            set { }
        }

        public new bool AreLiveUpdateChangesPossible => false;
    }
}
