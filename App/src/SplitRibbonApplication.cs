/*
 * Adds a split button to an existing panel and fills it with screenshot, rendering-view and export
 * buttons. The whole split button is enabled only while the settings object allows clicking and
 * the API is running. Any property change on the settings object and both API start and stop
 * events queue the same update on the dispatcher. The update also runs once during registration.
 */
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;

namespace App
{
    public class SplitRibbonApplication : RibbonPluginBase
    {
        private readonly IApiProvider apiProvider;
        private readonly ModuleCatalog screenshotSettings;
        private readonly ScreenshotCommands screenshotCommands;
        private readonly RenderingViewButton renderingViewButton;
        private readonly ExportCommands exportCommands;

        public SplitRibbonApplication(ModuleCatalog screenshotSettings, IApiProvider apiProvider, ScreenshotCommands screenshotCommands, RenderingViewButton renderingViewButton, ExportCommands exportCommands)
        {
            this.screenshotSettings = screenshotSettings;
            this.apiProvider = apiProvider;
            this.screenshotCommands = screenshotCommands;
            this.renderingViewButton = renderingViewButton;
            this.exportCommands = exportCommands;
        }

        public override void RegisterRibbon(
            UIControlledApplication uiApplication,
            ICommandFactory commandFactory)
        {
            // Single throws unless exactly one panel under LookupText has this name. So that panel
            // must already exist when this runs, and there must be only one.
            var visualizationRP = uiApplication.GetRibbonPanels(LookupText).Single(panel => panel.Name == EmbeddedStrings.GetString(7777));
            SplitButton screenshotSplitButton = (SplitButton)visualizationRP.AddItem(new SplitButtonData(EmbeddedStrings.GetString(8413), EmbeddedStrings.GetString(8442)));
            // With synchronization off, the split button's face stays on its current item instead
            // of following the last button used.
            screenshotSplitButton.IsSynchronizedWithCurrentItem = false;
            CreateButton(EmbeddedStrings.GetString(8413), screenshotCommands, screenshotSplitButton, commandFactory.CreateCommand(typeof(ScreenshotCommand)));
            CreateButton(EmbeddedStrings.GetString(8463), renderingViewButton, screenshotSplitButton, commandFactory.CreateCommand(typeof(PreviewCommand)));
            CreateButton(EmbeddedStrings.GetString(8502), exportCommands, screenshotSplitButton, commandFactory.CreateCommand(typeof(ExportCommand2)));

            // Any PropertyChanged triggers a re-check, whichever property changed.
            screenshotSettings.PropertyChanged += (_, __) =>
            {
                Dispatcher.InvokeAsync(UpdateScreenshotButton);
            };
            apiProvider.EltadorStarted += (_, __) =>
            {
                Dispatcher.InvokeAsync(UpdateScreenshotButton);
            };
            apiProvider.EltadorStopped += (_, __) =>
            {
                Dispatcher.InvokeAsync(UpdateScreenshotButton);
            };
            UpdateScreenshotButton();

            void UpdateScreenshotButton()
            {
                // Example: IsScreenshotButtonClickable true but the API stopped gives false, which
                // disables all three items in the split button at once.
                screenshotSplitButton.Enabled = screenshotSettings.IsScreenshotButtonClickable && apiProvider.IsRunning;
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
