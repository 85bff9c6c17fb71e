using System;
using System.Windows.Input;
using Eltador.Commands;
using Eltador.Gui.Hotkeys;
using Eltador.Hotkeys;

namespace Eltador.Gui.Renderer.Commands
{
    /// <summary>
    /// The renderer window's screenshot button: runs the screenshot command while it is enabled, and names the
    /// screenshot hotkey in its tool tip.
    /// </summary>
    public class TakeScreenshotUiCommand : System.Windows.Input.ICommand
    {
        private readonly TakeScreenshotCommand _command;
        private readonly IHotKey _hotKey;

        public TakeScreenshotUiCommand(TakeScreenshotCommand command, IHotKey hotKey)
        {
            _command = command;
            _hotKey = hotKey;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public string Title => _command.Title;

        public string ToolTip => $"{_command.Title} ({HotKeyViewModel.Format(_hotKey.KeyStroke)})";

        public bool CanExecute(object parameter)
        {
            return _command.IsEnabled;
        }

        public void Execute(object parameter)
        {
            _command.Execute();
        }
    }
}
