/*
 * Change-notifying capture state: a readable and settable CaptureStates value, its name, an
 * availability flag, and occupy and release calls that each take a state.
 */
using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface IApiCaptureState
        : INotifyPropertyChanged
    {
        bool IsAvailable { get; }

        CaptureStates State { get; set; }

        string StateName { get; }

        void Occupy(CaptureStates state);

        void Release(CaptureStates state);
    }
}
