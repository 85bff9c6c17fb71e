using System.Windows.Controls;
using System.Windows.Input;
using Eltador.Hotkeys;

namespace Eltador.Gui.Hotkeys
{
    /// <summary>
    /// A box that shows a hotkey and, while it has the focus, takes a new one from the keys
    /// pressed. The system-wide hotkeys are released meanwhile, so pressing the current one does
    /// not trigger it. A dangerous selection (see <see cref="IHotKeySelectHelper.IsDangerousHotKey"/>)
    /// is shown but not taken over.
    /// </summary>
    public class HotKeySelector : TextBox
    {
        private IHotKey _hotKey;
        private IHotKeySelectHelper _selectHelper;
        private IHotKeyHandler _hotKeyHandler;

        public HotKeySelector()
        {
            IsReadOnly = true;
            IsReadOnlyCaretVisible = false;
        }

        public void SetupDependencies(IHotKey hotKey, IHotKeySelectHelper selectHelper, IHotKeyHandler hotKeyHandler)
        {
            _hotKey = hotKey;
            _selectHelper = selectHelper;
            _hotKeyHandler = hotKeyHandler;
            _selectHelper.StateChanged += (sender, args) => Text = HotKeyViewModel.Format(_selectHelper.GetActiveSelection());
            ShowCurrentHotKey();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (_selectHelper == null)
            {
                return;
            }
            _ = _hotKeyHandler.ReleaseHotkeysAsync();
            _selectHelper.Reset();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (_selectHelper == null)
            {
                return;
            }
            ShowCurrentHotKey();
            _ = _hotKeyHandler.ClaimHotkeysAsync();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (_selectHelper == null)
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            e.Handled = true;
            if (_selectHelper.HasFullHotKey())
            {
                // A new press starts a new selection.
                _selectHelper.Reset();
            }
            _selectHelper.OnKeyDown(e);
            if (_selectHelper.HasFullHotKey() && !_selectHelper.IsDangerousHotKey())
            {
                _hotKey.KeyStroke = _selectHelper.GetActiveSelection();
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (_selectHelper == null)
            {
                base.OnPreviewKeyUp(e);
                return;
            }
            e.Handled = true;
            _selectHelper.OnKeyUp(e);
        }

        private void ShowCurrentHotKey()
        {
            var keyStroke = _hotKey.KeyStroke;
            _selectHelper.Set(keyStroke.Item1, keyStroke.Item2);
        }
    }
}
