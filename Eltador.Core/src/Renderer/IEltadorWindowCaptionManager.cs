/*
 * Change-notifying plain and branded captions, a parameterless SetCaption, and a mode string
 * getter.
 */
using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface IEltadorWindowCaptionManager
        : INotifyPropertyChanged
    {
        string Caption { get; }

        string BrandedCaption { get; }

        void SetCaption();

        string GetCaptionModeString();
    }
}
