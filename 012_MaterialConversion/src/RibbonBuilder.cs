/*
 * Builds the add-in's ribbon in Revit. CreateRibbon creates one tab, then calls one method per
 * panel, and each method adds a panel under that tab with push buttons or a combo box. Every push
 * button loads one image from a folder under the add-in's root path. It uses that image as the
 * large icon and a half-scale copy as the small one, and names a command class by assembly path
 * and full type name for Revit to create on click. Help links and tooltips are set on the control
 * that AddItem returns. The constructor only stores dependencies, so nothing touches the ribbon
 * until CreateRibbon runs.
 */
namespace MaterialConversion {
  using System;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using Autodesk.Revit.UI;
  using Eltador.Localization;

  public partial class RibbonBuilder {
    private const string    HelpUrl = @"https://help.example/knowledge-base/?utm_source=product&utm_medium=help";
    /// <summary>
    /// Revit's startup-time application object, through which every tab and panel here is created
    /// or looked up.
    /// </summary>
    private readonly UIControlledApplication                 _UIApplication;
    /// <summary>
    /// Supplies RootPath, the base folder of every icon path built below.
    /// </summary>
    private readonly IPathProvider                           _PathProvider;
    private readonly IStartupService                         _StartupService;
    private readonly ITaskScheduler                          _TaskScheduler;
    private readonly Logger                                  _Logger;

    public RibbonBuilder (UIControlledApplication uiApplication,
                          IPathProvider pathProvider,
                          IStartupService startupService,
                          ITaskScheduler taskScheduler,
                          Logger logger) {
      _UIApplication     = uiApplication;
      _PathProvider      = pathProvider;
      _StartupService    = startupService;
      _TaskScheduler     = taskScheduler;
      _Logger            = logger;
    }

    /// <summary>
    /// Read from the string resources on each access rather than cached, and passed by every panel
    /// method so all panels land in the tab CreateRibbon makes first.
    /// </summary>
    public static string TabName => StringResources.ReadString(2252);

    /// <summary>
    /// Order matters. The tab must exist before any panel is created in it, and AddFeebackButton
    /// must run before AddAboutButton, which looks up that method's panel instead of creating one.
    /// </summary>
    public void CreateRibbon() {
      _UIApplication.CreateRibbonTab(TabName);
      this.AddStartButton();
      this.AddViewSwitcher();
      this.AddAssetsButton();
      this.AddSoundButtons();
      this.AddManageUploads();
      this.AddSettingsButton();
      this.AddFeebackButton();
      this.AddAboutButton();
    }

    private void AddStartButton () {
      var ribbonPanel = _UIApplication.CreateRibbonPanel(TabName, Revit.Ribbon_Control_Title);
      // Path.Combine joins the root, an image folder and a file name, the last two read from
      // string resources. Because the Uri is parsed with UriKind.Absolute, a relative RootPath
      // would make the Uri constructor throw.
      var largeImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2288)), UriKind.Absolute));
      // The first argument is the button's internal name, which must be unique within the panel.
      // The last two tell Revit which assembly to load and which class to create on click. The
      // small Image is the large one scaled by 0.5 on both axes, so a 32×32 icon gives 16×16. No
      // AvailabilityClassName is set, so Revit's default availability rule applies here rather
      // than CommandAvailability.
      var pushButtonData =
          new PushButtonData(StringResources.ReadString(2321), Commands.Start_Title,
              typeof(StartupInitializer).Assembly.Location,
              typeof(StartupInitializer).FullName) {
              Image = new TransformedBitmap(largeImage, new ScaleTransform(0.5, 0.5)),
              LargeImage = largeImage
          };
      // AddItem returns a general RibbonItem, and the cast to PushButton holds because
      // PushButtonData was passed in.
      var pushButton = (PushButton) ribbonPanel.AddItem(pushButtonData);
      // A Url-type contextual help is what Revit opens when the user presses F1 over the control.
      pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
      pushButton.ToolTip = Commands.Start_HelpText;
    }

    /// <summary>
    /// This panel holds a combo box instead of a button. Each opening of its drop-down calls
    /// ComboBoxOnDropDownOpened on this builder, so the ribbon control keeps the builder referenced
    /// after CreateRibbon returns.
    /// </summary>
    private void AddViewSwitcher () {
      var ribbonPanel = _UIApplication.CreateRibbonPanel(TabName, Revit.Ribbon_ActiveDoc_Title);
      // Members are added only after AddItem, onto the live ComboBox rather than the ComboBoxData.
      // The box starts with the single member added below, built from a name and display text.
      var comboBoxData = new ComboBoxData(StringResources.ReadString(2494));
      var comboBox = (ComboBox) ribbonPanel.AddItem(comboBoxData);
      comboBox.LongDescription = Revit.Ribbon_ActiveDoc_Views_Name;
      comboBox.AddItem(
          new ComboBoxMemberData(
              StringResources.ReadString(2515),
              StringResources.ReadString(2524)));
      comboBox.DropDownOpened += this.ComboBoxOnDropDownOpened;
      comboBox.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
      comboBox.ToolTip = Revit.Ribbon_ActiveDoc_Views_HelpText;
    }

    /// <summary>
    /// Same pattern as AddStartButton, except that AvailabilityClassName makes Revit call
    /// CommandAvailability to decide whether the button is enabled in the current state.
    /// </summary>
    private void AddAssetsButton () {
      var ribbonPanel = _UIApplication.CreateRibbonPanel(TabName, Revit.Ribbon_Tools_Title);
      var largeImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2533)), UriKind.Absolute));
      var pushButtonData =
          new PushButtonData(StringResources.ReadString(2566),
              Commands.AssetLibrary_Title,
              typeof(WarmupCommand).Assembly.Location,
              typeof(WarmupCommand).FullName) {
              Image = new TransformedBitmap(largeImage, new ScaleTransform(0.5, 0.5)),
              LargeImage = largeImage,
              AvailabilityClassName = typeof(CommandAvailability).FullName
          };
      var pushButton = (PushButton)ribbonPanel.AddItem(pushButtonData);
      pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
      pushButton.ToolTip = Commands.AssetLibrary_HelpText;
    }

    /// <summary>
    /// Puts two buttons on one panel, each with its own image instance, internal name and command
    /// class. Neither sets an availability class, so both follow Revit's default rule.
    /// </summary>
    private void AddSoundButtons()
    {
        var ribbonPanel = _UIApplication.CreateRibbonPanel(TabName, Revit.Ribbon_Sound_Title);
        var faceImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2605)), UriKind.Absolute));
        var pushButtonData =
            new PushButtonData(StringResources.ReadString(2624), Revit.Ribbon_Sound_PlaceFace_Name,
                typeof(PlaceFaceCommand).Assembly.Location,
                typeof(PlaceFaceCommand).FullName)
            {
              Image = new TransformedBitmap(faceImage, new ScaleTransform(0.5, 0.5)),
              LargeImage = faceImage
            };
        var pushButton = (PushButton)ribbonPanel.AddItem(pushButtonData);
        pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
        pushButton.ToolTip = Revit.Ribbon_Sound_PlaceFace_HelpText;

        var workplaneImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2605)), UriKind.Absolute));
        var workplaneButtonData = new PushButtonData(StringResources.ReadString(2669),
                           Revit.Ribbon_Sound_PlaceWorkplane_Name,
                           typeof(PlaceWorkplaneCommand).Assembly.Location,
                           typeof(PlaceWorkplaneCommand).FullName)
        {
          Image = new TransformedBitmap(workplaneImage, new ScaleTransform(0.5, 0.5)),
          LargeImage = workplaneImage
        };
        var workplaneButton = (PushButton)ribbonPanel.AddItem(workplaneButtonData);
        workplaneButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
        workplaneButton.ToolTip = Revit.Ribbon_Sound_PlaceWorkplane_HelpText;
    }

    /// <summary>
    /// The panel title comes from the Miscellaneous resources rather than the Revit ones; otherwise
    /// this follows the CommandAvailability button pattern.
    /// </summary>
    private void AddManageUploads () {
      var ribbonPanel = _UIApplication.CreateRibbonPanel(TabName, Miscellaneous.ManageUploads_Title);
      var largeImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2736)), UriKind.Absolute));
      var pushButtonData =
          new PushButtonData(StringResources.ReadString(2773), Commands.Uploads_Title,
              typeof(UploadsCommand).Assembly.Location,
              typeof(UploadsCommand).FullName) {
              Image = new TransformedBitmap(largeImage, new ScaleTransform(0.5, 0.5)),
              LargeImage = largeImage,
              AvailabilityClassName = typeof(CommandAvailability).FullName
          };
      var pushButton = (PushButton)ribbonPanel.AddItem(pushButtonData);
      pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
      pushButton.ToolTip = Commands.Uploads_HelpText;
    }

    private void AddSettingsButton () {
      var ribbonPanel = _UIApplication.CreateRibbonPanel(TabName, Revit.Ribbon_Settings_Title);
      var largeImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2810)), UriKind.Absolute));
      var pushButtonData =
          new PushButtonData(StringResources.ReadString(2835),
              Commands.GeneralSettings_Title,
              typeof(GeneralSettingsCommand).Assembly.Location,
              typeof(GeneralSettingsCommand).FullName) {
              Image = new TransformedBitmap(largeImage, new ScaleTransform(0.5, 0.5)),
              LargeImage = largeImage,
              AvailabilityClassName = typeof(CommandAvailability).FullName
          };
      var pushButton = (PushButton)ribbonPanel.AddItem(pushButtonData);
      pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
      pushButton.ToolTip = Commands.GeneralSettings_HelpText;
    }

    /// <summary>
    /// Creates the panel that AddAboutButton later finds by this same title, so the two title
    /// lookups must stay identical.
    /// </summary>
    private void AddFeebackButton () {
      var ribbonPanel = _UIApplication.CreateRibbonPanel(TabName, Revit.Ribbon_Misc_Title);
      var largeImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2868)), UriKind.Absolute));
      var pushButtonData =
          new PushButtonData(StringResources.ReadString(2889), Commands.Feedback_Title,
              typeof(ShutdownCommand).Assembly.Location,
              typeof(ShutdownCommand).FullName) {
              Image = new TransformedBitmap(largeImage, new ScaleTransform(0.5, 0.5)),
              LargeImage = largeImage,
              AvailabilityClassName = typeof(CommandAvailability).FullName
          };
      var pushButton = (PushButton)ribbonPanel.AddItem(pushButtonData);
      pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
      pushButton.ToolTip = Commands.Feedback_HelpText;
    }

    private void AddAboutButton () {
      // Single throws if the tab has no panel or more than one panel with this title, so this
      // fails when run before AddFeebackButton.
      var ribbonPanel = _UIApplication.GetRibbonPanels(TabName).Single(p => p.Name == Revit.Ribbon_Misc_Title);
      var largeImage = new BitmapImage(new Uri(Path.Combine(_PathProvider.RootPath, StringResources.ReadString(2269), StringResources.ReadString(2914)), UriKind.Absolute));
      var pushButtonData =
          new PushButtonData(StringResources.ReadString(2933), Commands.About_Title,
              typeof(StartupCommand).Assembly.Location,
              typeof(StartupCommand).FullName) {
              Image = new TransformedBitmap(largeImage, new ScaleTransform(0.5, 0.5)),
              LargeImage = largeImage,
              AvailabilityClassName = typeof(CommandAvailability).FullName
          };
      var pushButton = (PushButton)ribbonPanel.AddItem(pushButtonData);
      pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, StringResources.ReadString(2348)));
      pushButton.ToolTip = Commands.About_HelpText;
    }

    /// <summary>
    /// Returns the startup service's wait task as is; it starts nothing itself.
    /// </summary>
    private Task fastApplicationLaunchCompleted () {
      return _StartupService.WaitForStartupAsync();
    }
  }
}
