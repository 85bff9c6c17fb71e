using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface ICameraSyncState
        : INotifyPropertyChanged
    {
        bool SyncHostAppToEltador { get; }

        /// <summary>
        /// The requested value can differ from the effective SyncHostAppToEltador value.
        /// </summary>
        bool SyncHostAppToEltadorRequested { get; set; }
    }
}
