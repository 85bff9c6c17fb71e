/*
 * Copies the custom caption text and its enabled flag into the settings writer, choosing the
 * Custom kind when the flag is set and Default otherwise.
 */
using System.ComponentModel;

namespace App
{
    /// <summary>
    /// Passes the custom window caption settings on to the settings writer.
    /// </summary>
    public class WindowCaptionBinder
    {
        public WindowCaptionBinder(ExportSettings window, SettingsWriter logger)
        {
            // Both settings share one handler, which rewrites kind and text together whatever
            // changed.
            window.CustomWindowCaption.PropertyChanged += OnCaptionPropertyChanged;
            window.CustomWindowCaptionEnabled.PropertyChanged += OnCaptionPropertyChanged;
            // This direct call uses the property name the handler checks, so the writer is filled
            // before either setting changes.
            OnCaptionPropertyChanged(null, new PropertyChangedEventArgs(EmbeddedStrings.GetString(32442)));

            void OnCaptionPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == EmbeddedStrings.GetString(32442))
                {
                    logger.SetKind(window.CustomWindowCaptionEnabled.ActiveValue
                        ? SettingsWriter.SourceKind.Custom : SettingsWriter.SourceKind.Default);
                    logger.SetSecondaryValue(window.CustomWindowCaption.ActiveValue);
                }
            }
        }
    }
}
