/*
 * Change-notifying interface with one read-write IsEnabled flag.
 */
using System.ComponentModel;

namespace Eltador.Hmd
{
    public interface IHmdState
        : INotifyPropertyChanged
    {
        bool IsEnabled { get; set; }
    }
}
