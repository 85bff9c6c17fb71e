/*
 * Wraps a ribbon push button as a two-state toggle. The checked flag picks which of two themed
 * icon sets and which tooltip the button shows. SetIsChecked updates the flag, the image and the
 * tooltip together. A theme-change handler redraws the icon for the current state, so the button
 * starts unchecked and keeps the right image across theme switches.
 */
using Autodesk.Revit.UI;

namespace Eltador.Revit.Plugin.UserInterface
{
    public class ThemedToggleButton
    {
        private readonly PushButton _pushButton;
        private readonly ThemedBitmapSource _uncheckedThemedBitmapSource;
        private readonly ThemedBitmapSource _checkedThemedBitmapSource;

        private readonly string _uncheckedToolTip;
        private readonly string _checkedToolTip;

        /// <summary>
        /// Only SetIsChecked changes this; nothing here flips it on click.
        /// </summary>
        private bool _isChecked;

        public ThemedToggleButton(
            PushButton pushButton,
            ThemedBitmapSource uncheckedThemedBitmapSource,
            ThemedBitmapSource checkedThemedBitmapSource,
            string uncheckedToolTip,
            string checkedToolTip,
            UIControlledApplication uiControlledApplication
        )
        {
            _pushButton = pushButton;
            _uncheckedThemedBitmapSource = uncheckedThemedBitmapSource;
            _checkedThemedBitmapSource = checkedThemedBitmapSource;
            _uncheckedToolTip = uncheckedToolTip;
            _checkedToolTip = checkedToolTip;

            // Sets the unchecked image and tooltip before the theme handler is subscribed, so the
            // button never shows a state other than the stored flag.
            SetIsChecked(false);

            RevitMultiVersion.SubscribeToThemeChanged(
                uiControlledApplication,
                () => _pushButton.SetImageAccordingToTheme(_isChecked
                    ? _checkedThemedBitmapSource
                    : _uncheckedThemedBitmapSource
                )
            );
        }

        public void SetIsChecked(bool value)
        {
            _isChecked = value;

            _pushButton.SetImageAccordingToTheme(_isChecked
                ? _checkedThemedBitmapSource
                : _uncheckedThemedBitmapSource
            );

            // The tooltip follows the same flag as the image, so both always describe the same
            // state.
            _pushButton.ToolTip = _isChecked ? _checkedToolTip : _uncheckedToolTip;
        }
    }
}
