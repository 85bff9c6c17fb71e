/*
 * Shows WPF message boxes owned by a renderer host window: Initialize stores a window record in
 * shared static state, and each later Show call checks that record and its Window before passing
 * the window returned by GetAndActivateWindow as owner to MessageBox.Show.
 */
using System;
using System.Windows;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Static class that represents a modal message box dialog window.<br />
    /// </summary>
    public static class RendererWindowHostMessageBox
    {
        #region Fields

        /// <summary>
        /// Set only by Initialize, so it stays null until then, and a later Initialize replaces it
        /// for all callers.
        /// </summary>
        private static RendererWindowHostWindowRecord _rendererWindowHostWindowRecord;

        #endregion

        #region Public methods

        public static void Initialize(RendererWindowHostWindowRecord rendererWindowHostWindowRecord)
        {
            _rendererWindowHostWindowRecord = rendererWindowHostWindowRecord;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.OK, MessageBoxOptions options = MessageBoxOptions.None)
        {
            // Calling Show before Initialize throws here, while a record whose Window is null
            // throws at the next check instead.
            if (_rendererWindowHostWindowRecord == null)
            {
                throw new InvalidOperationException(
                    "RendererWindowHostMessageBox is not initialized.");
            }

            if (_rendererWindowHostWindowRecord.Window == null)
            {
                throw new InvalidOperationException("Renderer window not available.");
            }

            // With the defaults, a call passing only text gives an OK-only box with an empty
            // caption and no icon, modal to the owner window.
            return MessageBox.Show(_rendererWindowHostWindowRecord.GetAndActivateWindow(), messageBoxText, caption,
                button,
                icon, defaultResult, options);
        }

        #endregion
    }
}
