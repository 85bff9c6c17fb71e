using System.Windows;
using System.Windows.Controls;
using Eltador.Localization;

namespace Eltador.Gui.SiteModels {
    public static class SiteModelDialogs {
        /// <summary>
        /// Shows a confirmation dialog asking the user if they want to save the currently entered data,
        /// wait until the import is finished and close the window or discard any changes.
        /// </summary>
        /// <param name="owner">The window to show the dialog above.</param>
        /// <returns><see langword="true"/> if the user wants to keep the data, <see langword="false"/> if the user wants to discard and <see langword="null"/> if the user cancels closing the window.</returns>
        public static bool? ShowSaveChangesBeforeLeaveConfirmationDialog(Window owner) {
            // The footer is right-aligned so the three buttons sit together at the right edge; the
            // auto-sized outer columns and the star middle column keep each button at its content
            // width.
            Grid footer = new Grid {
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            footer.ColumnDefinitions.Add(new ColumnDefinition());
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var confirmPrompt = new SiteModelPromptWindow {
                Footer = footer,
                Owner = owner
            };

            // Stays null when the prompt is closed without a button, such as via the title bar,
            // which maps to the null "cancel closing" result.
            Button clicked = null;

            Button AddButtonToFooter(Button button, int columnIndex) {
                button.SetValue(Grid.ColumnProperty, columnIndex);
                // Every button records itself before closing, so the result is decided only by
                // which instance was clicked, not by DialogResult.
                button.Click += (s, e) => {
                    clicked = button;
                    confirmPrompt.Close();
                };
                footer.Children.Add(button);
                return button;
            }

            var confirmButton = AddButtonToFooter(new Button {
                Content = Miscellaneous.Generic_ConfirmLeave_Confirm,
                IsDefault = true
            }, 0);

            var discardButton = AddButtonToFooter(new Button {
                Content = Miscellaneous.Generic_ConfirmLeave_Discard,
                Margin = new Thickness(8, 0, 8, 0)
            }, 1);

            // IsCancel lets Escape trigger this button, which gives the same null result as
            // closing the prompt.
            var cancelButton = AddButtonToFooter(new Button {
                Content = Miscellaneous.Generic_Cancel_Button,
                IsCancel = true
            }, 2);

            Core.Gui.ButtonThemes.SetRole(cancelButton, Core.Gui.ButtonRole.Cancel);

            confirmPrompt.ShowDialog();

            // Compared by reference against the created buttons, so the order of these checks does
            // not matter.
            if (clicked == confirmButton) return true;
            if (clicked == discardButton) return false;
            return null;
        }
    }
}
