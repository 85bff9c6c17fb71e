/*
 * Builds a panel with two push buttons, a pulldown holding two more, and a stacked settings item.
 * It then keeps their visibility and enabled state in step with the export status and whether the
 * API is running. Export status changes and the API start and stop events all lead to one updater,
 * which is queued on the dispatcher. The updater also runs once right after the buttons are
 * created. While an export or preview runs, the two panel buttons are hidden, the stacked item is
 * shown and the pulldown is disabled.
 */
using System;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;

namespace App
{
    public class RibbonApplication2 : RibbonPluginBase
    {
        private readonly IApiProvider apiProvider;
        private readonly PreviewButtonHost previewButtonHost;
        private readonly RecordButtonHost recordButtonHost;
        private readonly SettingsButtonHost settingsButtonHost;
        private readonly HelpButtonHost helpButtonHost;
        private readonly ExportStatus exportStatus;
        const string cStopTooltip = "Abort rendering video.";
        const string cPathTooltip = "Define the camera path";

        public RibbonApplication2(
            IApiProvider apiProvider,
            ExportStatus exportStatus,
            PreviewButtonHost previewButtonHost,
            RecordButtonHost recordButtonHost,
            SettingsButtonHost settingsButtonHost,
            HelpButtonHost helpButtonHost
        )
        {
            this.apiProvider = apiProvider;
            this.exportStatus = exportStatus;
            this.previewButtonHost = previewButtonHost;
            this.recordButtonHost = recordButtonHost;
            this.settingsButtonHost = settingsButtonHost;
            this.helpButtonHost = helpButtonHost;
        }

        public override void RegisterRibbon(
            UIControlledApplication applicationControl,
            ICommandFactory commandFactory
        )
        {
            RibbonPanel rp = applicationControl.CreateRibbonPanel(
                LookupText, EmbeddedStrings.GetString(8005)
            );

            // The cast holds because AddItem returns the item it built from the data, here a
            // PulldownButton. The two buttons that are created later with it as their parent go
            // inside it.
            PulldownButton pulldownButton = (PulldownButton)rp.AddItem(
                new PulldownButtonData(EmbeddedStrings.GetString(8016), EmbeddedStrings.GetString(8051))
                {
                    LargeImage = LoadIcon(EmbeddedStrings.GetString(8074)),
                    ToolTip = EmbeddedStrings.GetString(8103)
                }
            );
            pulldownButton.SetContextualHelp(DefaultHelp);

            // This variable is named previewButton, but it holds the button built from
            // recordButtonHost and ExportCommand. It is hidden whenever the exporter is busy.
            PushButton previewButton = CreateButton(
                EmbeddedStrings.GetString(8148),
                recordButtonHost,
                rp,
                commandFactory.CreateCommand(typeof(ExportCommand))
            );

            CreateButton(
                EmbeddedStrings.GetString(8193),
                settingsButtonHost,
                pulldownButton,
                commandFactory.CreateCommand(typeof(ModelCommand))
            );

            CreateButton(
                EmbeddedStrings.GetString(8220),
                helpButtonHost,
                pulldownButton,
                commandFactory.CreateCommand(typeof(SheetCommand))
            );

            PushButton recordButton = CreateButton(
                EmbeddedStrings.GetString(8247),
                previewButtonHost,
                rp, commandFactory.CreateCommand(typeof(MaterialCommand))
            );

            PushButtonData settingsButtonData = CreatePushButtonData(
                commandFactory.CreateCommand(typeof(SettingsCommand)), EmbeddedStrings.GetString(8270), EmbeddedStrings.GetString(8301), EmbeddedStrings.GetString(8322)
            );

            // The returned item is kept as exportingNotice. It is shown only while an export or
            // preview runs, in place of the two panel buttons that are hidden at that time.
            RibbonItem exportingNotice = RibbonFactory.AddStackedButton(
                rp, settingsButtonData, DefaultHelp, EmbeddedStrings.GetString(8351)
            );

            // One handler serves all three events. It ignores its arguments and queues
            // UpdateButtonStates on Dispatcher, so the ribbon items are not changed on the thread
            // that raised the event.
            void UpdateButtonVisibilities(object sender, EventArgs args)
            {
                Dispatcher.InvokeAsync(UpdateButtonStates);
            }

            // The handlers are attached first so that later changes are tracked. The direct call
            // below then sets the state that already holds at registration.
            exportStatus.StatusChanged += UpdateButtonVisibilities;
            apiProvider.EltadorStarted += UpdateButtonVisibilities;
            apiProvider.EltadorStopped += UpdateButtonVisibilities;

            // initialize button state
            UpdateButtonStates();

            void UpdateButtonStates()
            {
                // Either flag counts as busy. Example: IsExporting false and IsPreviewing true
                // still hides both panel buttons and disables the pulldown, whatever IsRunning
                // says.
                if (exportStatus.IsExporting || exportStatus.IsPreviewing)
                {
                    previewButton.Visible = false;
                    recordButton.Visible = false;
                    exportingNotice.Visible = true;
                    pulldownButton.Enabled = false;
                }
                else
                {
                    previewButton.Visible = true;
                    recordButton.Visible = true;
                    exportingNotice.Visible = false;
                    // When the exporter is idle, the pulldown is enabled only while the API
                    // reports that it is running.
                    pulldownButton.Enabled = apiProvider.IsRunning;
                }

                // Tells WPF to re-query CanExecute on its commands, so bound controls pick up the
                // new state now instead of at the next input event.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
