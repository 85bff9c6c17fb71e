/*
 * Observable holder for the status bar's current text and info level. Both setters go through
 * ObservableObject.SetProperty. The status bar control subscribes to this object's PropertyChanged
 * and restarts its marquee on each change.
 */
using Eltador;
using Eltador.Gui.UserControls;

namespace Eltador.Gui.StatusBar
{
    public class StatusBarTextProvider : ObservableObject
    {
        private string             _text;
        private StatusBarInfoLevel _infoLevel;

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public StatusBarInfoLevel InfoLevel
        {
            get => _infoLevel;
            set => SetProperty(ref _infoLevel, value);
        }
    }
}
