/*
 * Binds the screenshot command to a global hotkey when constructed: the modifier and key come from
 * the current settings, the hotkey is registered in the Unity container, and each press runs the
 * command in the background.
 */
using Eltador.Commands;
using Eltador.EltadorSettings;
using Eltador.Hotkeys;
using System;
using System.Threading.Tasks;
using Unity;

namespace Eltador.Bootstrapping
{
    /// <summary>
    ///  Will bind the screenshot command to the global hotkey
    /// </summary>
    public class BindScreenshotToGlobalHotkey
    {
        public const string ScreenshotHotKeyInstanceLabel = "ScreenshotHotKey";

        public BindScreenshotToGlobalHotkey(SettingsDataProvider settingsProvider, IHotKeyHandler hotKeyHandler, IUnityContainer container, TakeScreenshotCommand takeScreenshotCommand, CommandErrorHandler commandErrorHandler)
        {
            var modifierKeysProperty = SettingsPropertyCreator.CreateProperty<Setting.ScreenshotHotKeyModifierKeys, int>(settingsProvider.CurrentSettingsData);
            var pureKeyProperty = SettingsPropertyCreator.CreateProperty<Setting.ScreenshotHotKeyPureKey, int>(settingsProvider.CurrentSettingsData);
            var screenshotHotkey = hotKeyHandler.CreateHotKey(modifierKeysProperty, pureKeyProperty);
            // Registered under the named label so other code can resolve this same hotkey instance
            // from the container.
            container.RegisterInstance(ScreenshotHotKeyInstanceLabel, screenshotHotkey);

            screenshotHotkey.KeyPressed += (o, a) =>
            {
                // A press is ignored while the command is disabled; the continuation hands the
                // exception to the error handler only when the task did not run to completion.
                if (takeScreenshotCommand.IsEnabled)
                    Task.Run(takeScreenshotCommand.Execute).ContinueWith(t => commandErrorHandler.HandleException(t.Exception), TaskContinuationOptions.NotOnRanToCompletion);
            };
        }
    }
}
