/*
 * Change-notifying availability and running flags with start and stop calls.
 */
using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface ICaptureState
        : INotifyPropertyChanged
    {
        bool IsAvailable { get; }

        bool IsRunning { get; }

        void Start();

        void Stop();
    }
}
