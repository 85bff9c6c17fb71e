using System.Runtime.CompilerServices;

namespace Eltador.Gui
{
    /// <summary>
    /// <see cref="ViewModelBase" /> under the name the dialog view models use, with their setter
    /// that raises PropertyChanged only for a changed value.
    /// </summary>
    public abstract class BaseViewModel : ViewModelBase
    {
        protected bool SetAndRaiseIfChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, propertyName);
        }
    }
}
