/*
 * Mirrors the renderer's HMD usage reports into a bindable flag. Each OnHmdUsageChanged report
 * sets IsEnabled, and PropertyChanged is raised only when the value changes.
 */
using System.ComponentModel;
using Eltador.RendererApi;

namespace Eltador.Hmd
{
    /// <summary>
    /// Whether a head-mounted display is in use: follows the renderer's HMD usage reports.
    /// </summary>
    public class HmdState : IHmdState
    {
        private bool _isEnabled;

        public HmdState(IEltadorInstance eltadorInstance)
        {
            eltadorInstance.OnHmdUsageChanged += (_, e) => IsEnabled = e.IsActive;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Repeated reports of the same state raise no event, so listeners hear only real
                // transitions.
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }
    }
}
