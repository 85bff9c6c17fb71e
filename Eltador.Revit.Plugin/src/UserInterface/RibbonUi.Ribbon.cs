/*
 * Builds the plugin's ribbon tab in Revit and exposes the controls that other code updates later.
 * CreateUi creates the tab and then its panels in a fixed sequence. Each panel method adds buttons
 * through shared helpers: they wrap the label, bind the button to an external command class by
 * assembly path and type name, and attach the default help link and a tooltip. They also load
 * light and dark icons, which are swapped when the UI theme changes. Some tool buttons depend on
 * the running Revit version. CleanupAfterStartupCrash disables the panels already on the tab.
 */
using System;
using System.Windows;
using Autodesk.Revit.UI;
using Eltador.IO;

namespace Eltador.Revit.Plugin.UserInterface
{
    public class RibbonUi
    {
        /// <summary>
        /// Used both to create the tab and to find its panels in CleanupAfterStartupCrash, so the
        /// two stay in step only while this is the single source of the name.
        /// </summary>
        private const string TabName = @"Eltador™";

        /// <summary>
        /// HelpPath is a const, so its value is available here even though it is declared on the
        /// next line. One help object is shared by every control.
        /// </summary>
        private static readonly ContextualHelp DefaultHelp = new ContextualHelp(ContextualHelpType.Url, HelpPath);
        private const string HelpPath = @"https://help.example/knowledge-base/?utm_source=product&utm_medium=help";

        private readonly UIControlledApplication _application;
        private readonly IRevitVersionInformation _versionInformation;
        private readonly ISpecialPaths _specialPaths;
        private readonly ILogger _logger;

        /// <summary>
        /// These public properties stay null until CreateUi has run; they are assigned once there
        /// and never replaced.
        /// </summary>
        public PushButton StartButton { get; private set; }
        public PushButton PauseButton { get; private set; }
        public PushButton ResumeButton { get; private set; }

        public SplitButton CameraSplitButton { get; private set; }
        public ThemedToggleButton CameraSyncToggle { get; private set; }
        public ThemedToggleButton LiveCameraToggle { get; private set; }

        public PushButton DocumentLabel { get; private set; }
        public ComboBoxMember BoxMember { get; private set; }
        public ComboBox ViewComboBox { get; private set; }
        public PushButton ScreenshotButton { get; private set; }

        public RibbonUi(
            UIControlledApplication application,
            IRevitVersionInformation versionInformation,
            ISpecialPaths specialPaths,
            ILogger logger
        )
        {
            _application = application;
            _versionInformation = versionInformation;
            _specialPaths = specialPaths;
            _logger = logger;
        }

        /// <summary>
        /// The panels are created in this order after the tab exists, and each panel method fills
        /// one or more of the public control properties.
        /// </summary>
        public void CreateUi()
        {
            _application.CreateRibbonTab(TabName);

            CreateControlPanel();
            CreateCameraPanel();

            CreateActiveDocumentPanel();
            CreateToolsPanel();
            CreateUploadsPanel();
            CreateSoundPanel();
            CreateSettingsPanel();
            CreateMiscPanel();
            CreateUserAreaPanel();
        }

        /// <summary>
        /// In rare cases, Revit somehow keeps the ribbon after shutting down or closing the document,
        /// so the control panel is still present, but non-functional. This is a workaround to disable
        /// all panels at least.
        /// </summary>
        public void CleanupAfterStartupCrash()
        {
            // Any exception is swallowed. If enabling a panel fails, the loop stops, so panels
            // after it keep their current state.
            try
            {
                foreach (var ribbonPanel in _application.GetRibbonPanels(TabName))
                {
                    ribbonPanel.Enabled = false;
                }
            }
            catch
            {
                // ignore
            }
        }

        private void CreateControlPanel()
        {
            // The internal panel name is fixed; only the displayed Title comes from localization.
            var panel = _application.CreateRibbonPanel(TabName, "Control");
            panel.Title = Localization.Revit.Ribbon_Control_Title;

            StartButton = CreateThemedButtonOnPanel<StartRendererExternalCommand>(
                panel,
                "Start",
                Localization.Revit.Ribbon_Control_Start_Name,
                IconFilename.Eltador,
                Localization.Commands.Start_Title);

            // Pause and Resume are bound to the same command class and both start hidden. Other
            // code must set their Visible flags to show one of them.
            PauseButton = CreateThemedButtonOnPanel<EnableOrDisableLiveUpdatesExternalCommand>(
                panel,
                "PauseLiveUpdates",
                Localization.Commands.LiveUpdates_Disable_HelpText,
                IconFilename.EltadorPause,
                Localization.Revit.LiveUpdates_Pause_HelpText,
                ButtonWidth.Short);

            PauseButton.Visible = false;

            ResumeButton = CreateThemedButtonOnPanel<EnableOrDisableLiveUpdatesExternalCommand>(
                panel,
                "ResumeLiveUpdates",
                Localization.Commands.LiveUpdates_Enable_HelpText,
                IconFilename.EltadorStart,
                Localization.Revit.LiveUpdates_Resume_HelpText,
                ButtonWidth.Short);

            ResumeButton.Visible = false;
        }

        private void CreateCameraPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "Camera");
            panel.Title = Localization.Revit.Ribbon_Camera_Title;

            // The split button holds the two camera toggles. Each toggle is returned as a
            // ThemedToggleButton so callers can switch its checked state.
            CameraSplitButton = panel.AddItem(new SplitButtonData(
                "ChooseCameraSync",
                "Camera Sync"
            )) as SplitButton;
            CameraSplitButton.SetContextualHelp(DefaultHelp);

            CameraSyncToggle = CreateThemedToggleOnSplit<EnableOrDisableCameraSyncCommand>(
                CameraSplitButton,
                "ToggleCameraSync",
                Localization.Revit.Ribbon_Camera_CameraSync_Name,
                IconFilename.CameraSyncStart,
                IconFilename.CameraSyncPause,
                Localization.Revit.Ribbon_Camera_CameraSync_Activate_HelpText,
                Localization.Revit.Ribbon_Camera_CameraSync_Deactivate_HelpText,
                ButtonWidth.Wide
            );

            LiveCameraToggle = CreateThemedToggleOnSplit<EnableOrDisableLiveCameraCommand>(
                CameraSplitButton,
                "ToggleLiveCamera",
                Localization.Revit.Ribbon_Camera_LiveCamera_Name,
                IconFilename.LiveCameraStart,
                IconFilename.LiveCameraPause,
                Localization.Revit.Ribbon_Camera_LiveCamera_Activate_HelpText,
                Localization.Revit.Ribbon_Camera_LiveCamera_Deactivate_HelpText,
                ButtonWidth.Wide
            );
        }

        private void CreateActiveDocumentPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "Active Document");
            panel.Title = Localization.Revit.Ribbon_ActiveDoc_Title;

            // The document label is a disabled push button bound to DummyExternalCommand. It
            // serves as a text display stacked above the view combo box.
            var documentLabelData = new PushButtonData("ActiveDocument", "Text", typeof(DummyExternalCommand).Assembly.Location, typeof(DummyExternalCommand).FullName);
            var viewComboBoxData = new ComboBoxData("ActiveView");
            var items = panel.AddStackedItems(documentLabelData, viewComboBoxData);

            // AddStackedItems returns the items in argument order, so index 0 is the label and
            // index 1 is the combo box.
            DocumentLabel = items[0] as PushButton;
            DocumentLabel.Enabled = false;
            DocumentLabel.SetContextualHelp(DefaultHelp);

            ViewComboBox = (ComboBox)items[1];
            ViewComboBox.LongDescription = Localization.Revit.Ribbon_ActiveDoc_Views_Name;
            ViewComboBox.SetContextualHelp(DefaultHelp);
            ViewComboBox.ToolTip = Localization.Revit.Ribbon_ActiveDoc_Views_HelpText;
            // A single disabled placeholder member is added so the combo box has content before
            // any views are listed.
            BoxMember = ViewComboBox.AddItem(new ComboBoxMemberData("Name", "Text"));
            BoxMember.Enabled = false;
        }

        private void CreateToolsPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "Tools");
            panel.Title = Localization.Revit.Ribbon_Tools_Title;

            ScreenshotButton = CreateThemedButtonOnPanel<RevitTakeScreenshotExternalCommand>(
                panel,
                "RevitTakeScreenshot",
                Localization.Revit.Commands_DocumentScreenshot_Title,
                IconFilename.Screenshot,
                Localization.Revit.Commands_DocumentScreenshot_HelpText);
            

            // The version gates are cumulative. For example, Revit 2018 gets the asset library
            // button but not the material buttons, while any version above 2018 gets all three.
            if (_versionInformation.RevitVersion > RevitVersion.REVIT2015)
            {
                CreateThemedButtonOnPanel<OpenAssetLibraryBrowserExternalCommand>(
                    panel,
                    "AssetLibraryBrowser",
                    Localization.Commands.AssetLibrary_Title,
                    IconFilename.AssetLibrary,
                    String.Format(Localization.Commands.AssetLibrary_HelpText, Eltador.Constants.Revit.BrandName));
            }

            if (_versionInformation.RevitVersion > RevitVersion.REVIT2018)
            {
                CreateThemedButtonOnPanel<OpenMaterialLibraryExternalCommand>(
                    panel,
                    "MaterialLibrary",
                    Localization.Commands.MaterialLibrary_Title,
                    IconFilename.MaterialLibrary,
                    Localization.Commands.MaterialLibrary_HelpText);

                CreateThemedButtonOnPanel<OpenMaterialEditorExternalCommand>(
                    panel,
                    "MaterialEditor",
                    Localization.Commands.MaterialEditor_Title,
                    IconFilename.MaterialEditor,
                    Localization.Commands.MaterialEditor_HelpText);
            }
        }

        private void CreateUploadsPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "Manage Uploads");
            panel.Title = Localization.UploadManagement.Title;

            CreateThemedButtonOnPanel<OpenUploadsManagerExternalCommand>(
                panel,
                "ShowUploadsManager",
                Localization.Commands.UploadManagement_Title,
                IconFilename.UploadManagement,
                Localization.Commands.UploadManagement_HelpText);
        }

        private void CreateSoundPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "Sound");
            panel.Title = Localization.Revit.Ribbon_Sound_Title;

            // The split button groups the two sound placement commands; the first added is listed
            // first.
            var sound = panel.AddItem(new SplitButtonData(
                "PlaceSoundsource",
                Localization.Revit.Ribbon_Sound_Place_Title
            )) as SplitButton;

            // ReSharper disable once PossibleNullReferenceException
            sound.SetContextualHelp(DefaultHelp);

            CreateThemedButtonOnSplit<PlaceSoundsourceOnFaceExternalCommand>(
                sound,
                "PlaceSoundsourceOnFace",
                Localization.Revit.Ribbon_Sound_PlaceFace_Name,
                IconFilename.Sound,
                Localization.Revit.Ribbon_Sound_PlaceFace_HelpText,
                ButtonWidth.Wide);

            CreateThemedButtonOnSplit<PlaceSoundsourceOnActiveWorkplaneExternalCommand>(
                sound,
                "PlaceSoundsourceOnActiveWorkplane",
                Localization.Revit.Ribbon_Sound_PlaceWorkplane_Name,
                IconFilename.Sound,
                Localization.Revit.Ribbon_Sound_PlaceWorkplane_HelpText,
                ButtonWidth.Wide);
        }

        private void CreateSettingsPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "Settings");
            panel.Title = Localization.Revit.Ribbon_Settings_Title;

            CreateThemedButtonOnPanel<OpenGeneralSettingsExternalCommand>(
                panel,
                "General Settings",
                Localization.Commands.GeneralSettings_Title,
                IconFilename.Settings,
                Localization.Commands.GeneralSettings_HelpText);
        }

        private void CreateMiscPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "Misc");
            panel.Title = Localization.Revit.Ribbon_Misc_Title;

            CreateThemedButtonOnPanel<OpenFeedbackExternalCommand>(
                panel,
                "OpenFeedback",
                Localization.Feedback.Feedback_Title,
                IconFilename.Feedback,
                Localization.Commands.Feedback_HelpText);

            CreateThemedButtonOnPanel<OpenAboutExternalCommand>(
                panel,
                "OpenAbout",
                Localization.Commands.About_Title,
                IconFilename.About,
                Localization.Commands.About_HelpText);

            CreateThemedButtonOnPanel<BuyEltadorExternalCommand>(
                panel,
                "BuyEltador",
                Localization.Commands.BuyEltador_Title,
                IconFilename.Shop,
                Localization.Commands.BuyEltador_HelpText);
        }

        private void CreateUserAreaPanel()
        {
            var panel = _application.CreateRibbonPanel(TabName, "User");
            panel.Title = Localization.Revit.Ribbon_User_Title;

            CreateThemedButtonOnPanel<OpenUserAreaExternalCommand>(
                panel,
                "OpenUserArea",
                Localization.Commands.UserArea_Title,
                IconFilename.UserArea,
                Localization.Commands.UserArea_HelpText);
        }

        /// <summary>
        /// Sets the icon for the current theme now and again on every theme change. The handler
        /// captures the button and its images for as long as the subscription lasts.
        /// </summary>
        private void SetImageAndSubscribeToThemeChanged(PushButton button, IconFilename iconFilename)
        {
            var themedBitmapSource = new ThemedBitmapSource(_specialPaths, iconFilename, _logger);
            button.SetImageAccordingToTheme(themedBitmapSource);

            RevitMultiVersion.SubscribeToThemeChanged(
                _application,
                () => button.SetImageAccordingToTheme(themedBitmapSource)
            );
        }

        /// <summary>
        /// Creates a panel button whose label is wrapped to the given width and whose command class
        /// is loaded by Revit from the assembly path and full type name. The availability class is
        /// set only here, not on split-button entries. The icon is handled by
        /// SetImageAndSubscribeToThemeChanged.
        /// </summary>
        private PushButton CreateThemedButtonOnPanel<TCommand>(
            RibbonPanel panel, string name, string text,
            IconFilename iconFilename, string toolTip,
            ButtonWidth buttonWidth = ButtonWidth.Normal)
            where TCommand : IExternalCommand, new()
        {
            var wrapppedText = RibbonTextFormatter.WrapText(text, (int)buttonWidth);

            var assemblyLocation = typeof(TCommand).Assembly.Location;
            var commandClassName = typeof(TCommand).FullName;
            var availabilityClassName = typeof(AlwaysVisibleExternalCommandAvailability).FullName;
            var pushButtonData = new PushButtonData(name, wrapppedText, assemblyLocation, commandClassName)
            {
                AvailabilityClassName = availabilityClassName
            };

            var button = (PushButton)panel.AddItem(pushButtonData);
            button.SetContextualHelp(DefaultHelp);
            button.ToolTip = toolTip;

            SetImageAndSubscribeToThemeChanged(button, iconFilename);

            return button;
        }

        /// <summary>
        /// Shared by both split-button helpers. The text is trimmed before it is wrapped, and the
        /// button gets no icon here, so callers add their own image handling.
        /// </summary>
        private static PushButton CreateButtonOnSplit<TCommand>(
            SplitButton splitButton, string name, string text,
            string toolTip,
            ButtonWidth buttonWidth = ButtonWidth.Normal)
            where TCommand : IExternalCommand, new()
        {
            var wrapppedText = RibbonTextFormatter.WrapText(
                RibbonTextFormatter.TrimButtonText(text), (int)buttonWidth);

            var data = new PushButtonData(name, wrapppedText,
                typeof(TCommand).Assembly.Location, typeof(TCommand).FullName);

            var button = splitButton.AddPushButton(data);
            button.SetContextualHelp(DefaultHelp);
            button.ToolTip = toolTip;

            return button;
        }

        /// <summary>
        /// Adds a plain split-button entry and then gives it a theme-aware icon.
        /// </summary>
        private void CreateThemedButtonOnSplit<TCommand>(
            SplitButton splitButton, string name, string text,
            IconFilename iconFilename, string toolTip,
            ButtonWidth buttonWidth = ButtonWidth.Normal)
            where TCommand : IExternalCommand, new()
        {
            var button = CreateButtonOnSplit<TCommand>(
                splitButton, name, text, toolTip, buttonWidth
            );

            SetImageAndSubscribeToThemeChanged(button, iconFilename);
        }

        /// <summary>
        /// Returns the button wrapped in ThemedToggleButton instead of calling
        /// SetImageAndSubscribeToThemeChanged. The wrapper subscribes to theme changes itself and
        /// picks the icon from its checked state. The initial tooltip is the unchecked one.
        /// </summary>
        private ThemedToggleButton CreateThemedToggleOnSplit<TCommand>(
            SplitButton splitButton, string name, string text,
            IconFilename uncheckedIconFilename, IconFilename checkedIconFilename,
            string uncheckedToolTip, string checkedToolTip,
            ButtonWidth buttonWidth = ButtonWidth.Normal)
            where TCommand : IExternalCommand, new()
        {
            var button = CreateButtonOnSplit<TCommand>(
                splitButton, name, text, uncheckedToolTip, buttonWidth);

            var uncheckedThemedBitmapSource = new ThemedBitmapSource(_specialPaths, uncheckedIconFilename, _logger);
            var checkedThemedBitmapSource = new ThemedBitmapSource(_specialPaths, checkedIconFilename, _logger);

            return new ThemedToggleButton(button,
                uncheckedThemedBitmapSource, checkedThemedBitmapSource,
                uncheckedToolTip, checkedToolTip, _application
            );
        }
    }
}
