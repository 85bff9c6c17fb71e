/*
 * Builds the Eltador toolbar, the Eltador submenu under Extensions, and a context-menu entry for
 * saving a component as an external document. Each command is described by a CommandDefinition,
 * which CreateUiCommand turns into one host command. AddCommand then puts that command on both the
 * toolbar and the menu, so the two keep the same order and groups; the store command is the
 * exception and is handled on its own. Most commands only forward to a request method on an
 * injected service. The rendering commands read and replace the shared
 * CurrentRenderingStateProvider state. Enabled and checked states are not stored but recomputed
 * whenever the host asks through CheckAvailability.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.IO;
using Eltador.Localization;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.UI;
using Eltador.Sketchup.SketchupApi;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin;

// The core's namespaces Eltador.Commands and Eltador.Feedback would hide the localization classes.
using Commands = Eltador.Localization.Commands;
using Feedback = Eltador.Localization.Feedback;

public class SketchupUiDefinition
{
    /// <summary>
    /// Describes one command; the two delegates are evaluated anew on every availability check, so
    /// IsEnabled and IsChecked always follow the current state.
    /// </summary>
    private class CommandDefinition
    {
        public string Title { get; init; }
        public string HelpText { get; init; }
        public string IconName { get; init; }
        public Func<Task>? ExecuteAction { get; init; }

        /// <summary>
        /// By default a command is always enabled and never checked; only the live updates and
        /// camera sync commands replace these.
        /// </summary>
        public Func<bool> IsEnabledFunc { get; init; } = () => true;
        public Func<bool> IsCheckedFunc { get; init; } = () => false;

        public bool IsEnabled => this.IsEnabledFunc();
        public bool IsChecked => this.IsCheckedFunc();
    }

    private readonly IUiFactory _factory;
    private readonly IApplicationDirectories _applicationDirectories;
    private readonly ILogger _logger;
    private readonly SketchupRenderingSync _renderingSync;
    private readonly SketchupAssets _assets;
    private readonly SketchupMaterials _materials;
    private readonly SketchupUploadManagement _uploadManagement;
    private readonly SketchupSettings _settings;
    private readonly SketchupFeedbackDialog _feedbackDialog;
    private readonly SketchupAboutDialog _aboutDialog;
    private readonly SketchupLicense _license;
    private readonly SketchupCustomObjects _customObjects;
    private readonly CurrentRenderingStateProvider _renderingStateProvider;
    private readonly ICadDispatcher _cadDispatcher;
    private readonly ISketchup _sketchup;
    private readonly ICadEnvironment _environment;

    public SketchupUiDefinition(IUiFactory factory, IApplicationDirectories applicationDirectories, ILogger logger, SketchupRenderingSync renderingSync, SketchupAssets assets, SketchupMaterials materials, SketchupUploadManagement uploadManagement,
                        SketchupSettings settings, SketchupFeedbackDialog feedbackDialog, SketchupAboutDialog aboutDialog, SketchupLicense license, SketchupCustomObjects customObjects, CurrentRenderingStateProvider renderingStateProvider,
                        ICadDispatcher cadDispatcher, ISketchup sketchup, ICadEnvironment environment)
    {
        _factory = factory;
        _applicationDirectories = applicationDirectories;
        _logger = logger;
        _renderingSync = renderingSync;
        _assets = assets;
        _materials = materials;
        _uploadManagement = uploadManagement;
        _settings = settings;
        _feedbackDialog = feedbackDialog;
        _aboutDialog = aboutDialog;
        _license = license;
        _customObjects = customObjects;
        _renderingStateProvider = renderingStateProvider;
        _cadDispatcher = cadDispatcher;
        _sketchup = sketchup;
        _environment = environment;
    }

    /// <summary>
    /// Icons are looked up in the Resources folder under the application root, e.g.
    /// Resources/start.svg.
    /// </summary>
    private string GetResourcePath()
    {
        return Path.Combine(_applicationDirectories.RootPath, "Resources");
    }

    /// <summary>
    /// Call this once. Each call creates another toolbar and adds another "Eltador" submenu.
    /// </summary>
    public void CreateToolbar()
    {
        var toolbar = CreateEmptyToolbar("Eltador");
        var menu = CreateEmptyMenu();
        AddCommands(toolbar, menu);
    }

    internal IToolbar CreateEmptyToolbar(string name)
    {
        return _factory.CreateToolbar(name);
    }

    internal IMenu CreateEmptyMenu()
    {
        return _factory.GetMenu("Extensions").AddSubmenu("Eltador");
    }

    [SuppressMessage("Style", "IDE0060:Entfernen Sie nicht verwendete Parameter.", Justification = "<Ausstehend>")]
    private void AddCommands(IToolbar toolbar, IMenu menu)
    {
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.Start_Title,
            HelpText = Commands.Start_HelpText,
            IconName = "start.png",
            ExecuteAction = async () =>
            {
                // While a session runs, Start re-exports the whole active document instead of
                // starting a second renderer; otherwise it raises the start request through the
                // rendering sync. The null-forgiving Session relies on Session being set whenever
                // IsRunning is true.
                RenderingState state = _renderingStateProvider.CurrentState;
                if(state.IsRunning)
                {
                    await state.Session!.ExecuteFullExportOnActiveDocumentAsync();
                }
                else
                {
                    await _renderingSync.RequestStartRendererAsync();
                }
            }
        });
        // Can only be toggled while rendering runs; its checkmark shows AreLiveUpdatesRequested.
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.LiveUpdates_Title,
            HelpText = Commands.LiveUpdates_Enable_HelpText,
            IconName = "live_updates.png",
            ExecuteAction = () =>
            {
                RenderingState state = _renderingStateProvider.CurrentState;
                // The with-expression copies the state with the flag flipped; assigning the copy
                // back is the only way the shared state changes here.
                _renderingStateProvider.CurrentState = state with { AreLiveUpdatesRequested = !state.AreLiveUpdatesRequested };
                // The live viewport, if there is one, gets the new value read back from the
                // provider, e.g. false becomes true and SetAreLiveUpdatesRequested(true) is
                // called; with no viewport only the flag changes.
                state.LiveViewport?.SetAreLiveUpdatesRequested(_renderingStateProvider.CurrentState.AreLiveUpdatesRequested);
                return Task.FromResult(0);
            },
            IsEnabledFunc = () => _renderingStateProvider.CurrentState.IsRunning,
            IsCheckedFunc = () => _renderingStateProvider.CurrentState.AreLiveUpdatesRequested,
        });
        // Has no IsEnabledFunc, so it stays enabled even when nothing is rendering; it only flips
        // IsCameraSyncEnabled.
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.CameraSync_Title,
            HelpText = string.Format(Commands.CameraSync_Enable_HelpText, _environment.HostBrandName),
            IconName = "synch_camera.png",
            ExecuteAction = () =>
            {
                RenderingState state = _renderingStateProvider.CurrentState;
                _renderingStateProvider.CurrentState = state with { IsCameraSyncEnabled = !state.IsCameraSyncEnabled };
                return Task.FromResult(0);
            },
            IsCheckedFunc = () => _renderingStateProvider.CurrentState.IsCameraSyncEnabled
        });
        // Separators are added to the toolbar and the menu alike so both show the same groups.
        toolbar.AddSeparator();
        menu.AddSeparator();
        AddCommand(toolbar, menu, new()
        {
            Title = SketchUp.Objects_Title,
            HelpText = SketchUp.Objects_HelpText,
            IconName = "eltador_objects.png",
            ExecuteAction = _customObjects.RequestOpenCustomObjectsDialogAsync
        });
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.AssetLibrary_Title,
            HelpText = string.Format(Commands.AssetLibrary_HelpText, _environment.HostBrandName),
            IconName = "asset_library.png",
            ExecuteAction = _assets.RequestOpenAssetLibraryAsync
        });
        // Task.Run starts the library request on a thread-pool thread instead of on the thread
        // that executed the command; the About and user area commands do the same.
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.MaterialLibrary_Title,
            HelpText = string.Format(Commands.MaterialLibrary_HelpText, _environment.HostBrandName),
            IconName = "material_library.png",
            ExecuteAction = () => Task.Run(_materials.RequestOpenMaterialLibraryAsync)
        });
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.MaterialEditor_Title,
            HelpText = Commands.MaterialEditor_HelpText,
            IconName = "material_editor.png",
            ExecuteAction = _materials.RequestOpenMaterialEditorAsync
        });
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.UploadManagement_Title,
            HelpText = Commands.UploadManagement_HelpText,
            IconName = "upload_management.png",
            ExecuteAction = _uploadManagement.RequestOpenUploadManagementDialogAsync
        });
        toolbar.AddSeparator();
        menu.AddSeparator();
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.GeneralSettings_Title,
            HelpText = Commands.GeneralSettings_HelpText,
            IconName = "settings.png",
            ExecuteAction = _settings.RequestOpenGeneralSettingsDialogAsync
        });
        toolbar.AddSeparator();
        menu.AddSeparator();
        AddCommand(toolbar, menu, new()
        {
            Title = Feedback.Feedback_Title,
            HelpText = Commands.Feedback_HelpText,
            IconName = "feedback.png",
            ExecuteAction = _feedbackDialog.RequestOpenFeedbackDialogAsync
        });
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.About_Title,
            HelpText = Commands.About_HelpText,
            IconName = "about.png",
            ExecuteAction = () => Task.Run(_aboutDialog.RequestOpenAboutDialogAsync)
        });
        // Built once so the same definition can produce a toolbar button later; the store command
        // always goes into the menu.
        CommandDefinition? buyCommandDefinition = new()
        {
            Title = Commands.BuyEltador_Title,
            HelpText = Commands.BuyEltador_HelpText,
            IconName = "shop.png",
            ExecuteAction = _license.RequestOpenEltadorStoreAsync
        };
        // The same ICommand serves the menu and, if the store is shown now, the toolbar.
        ICommand buyCommand = CreateUiCommand(buyCommandDefinition);
        menu.AddItem(buyCommand);
        // The toolbar button depends on ShowStore at startup. When it is hidden, the first license
        // change that shows the store adds it.
        if(_license.LicenseState.ShowStore)
        {
            // Add icon to toolbar.
            toolbar.AddItem(buyCommand);
        } else
        {
            // No icon for now, but listen for future state changes.
            EventHandler onLicenseStateChanged = null;
            // Declared before being assigned so the lambda can refer to itself. It unsubscribes
            // the first time ShowStore is true, so the toolbar button is added at most once; calls
            // while ShowStore is false leave it subscribed.
            onLicenseStateChanged = (_, _) =>
            {
                if(!_license.LicenseState.ShowStore)
                    return;
                _license.LicenseStateChanged -= onLicenseStateChanged;
                // The renderer side tells the state from its connection's thread; the toolbar is SketchUp's.
                _ = _cadDispatcher.InvokeAsync(() => toolbar.AddItem(CreateUiCommand(buyCommandDefinition)));
            };
            _license.LicenseStateChanged += onLicenseStateChanged;
        }
        toolbar.AddSeparator();
        menu.AddSeparator();
        AddCommand(toolbar, menu, new()
        {
            Title = Commands.UserArea_Title,
            HelpText = Commands.UserArea_HelpText,
            IconName = "user_area.png",
            ExecuteAction = () => Task.Run(_license.RequestOpenUserAreaAsync)
        });
        // This command is not on the toolbar or in the Eltador menu; only the context-menu handler
        // below adds it.
        ICommand saveAsExternalDocumentCommand = _factory.CreateCommand(SketchUp.Commands_ExternalDocument_Title);
        saveAsExternalDocumentCommand.Executed += (_, _) =>
        {
            // The save request task is discarded, so the handler returns without awaiting it.
            IComponentDefinition definition = GetSelectedComponentDefinition();
            _ = _customObjects.RequestSaveNativeObjectAsExternalDocumentAsync(definition);
        };
        // The entry is enabled only if the selected component's definition can be saved as an
        // external document.
        saveAsExternalDocumentCommand.CheckAvailability += (sender, args) =>
        {
            IComponentDefinition Definition = GetSelectedComponentDefinition();
            args.IsEnabled = _customObjects.CanSaveAsExternalDocument(Definition);
        };
        // Offered only when exactly one entity is selected and it is a component instance, which
        // is what GetSelectedComponentDefinition needs.
        _factory.AddContextMenuHandler(contextMenu =>
        {
            var selection = _sketchup.ActiveModel.Selection.ToArray();
            if(selection.Length == 1 && selection.Single() is IComponentInstance)
                contextMenu.AddItem(saveAsExternalDocumentCommand);
        });

        // Single throws unless exactly one entity is selected, and the cast throws unless that
        // entity is a component instance.
        IComponentDefinition GetSelectedComponentDefinition()
        {
            var component = (IComponentInstance)_sketchup.ActiveModel.Selection.ToArray().Single();
            return component.Definition;
        }
    }

    /// <summary>
    /// Adds one command object to both places, so a single click handler and availability check
    /// serve the toolbar and the menu.
    /// </summary>
    private void AddCommand(IToolbar toolbar, IMenu menu, CommandDefinition command)
    {
        ICommand uiCommand = CreateUiCommand(command);
        toolbar.AddItem(uiCommand);
        menu.AddItem(uiCommand);
    }

    private ICommand CreateUiCommand(CommandDefinition command)
    {
        // Environment.NewLine is replaced before bare newlines so a two-character line break
        // becomes one space, e.g. a title split over two lines as Live and Updates becomes Live
        // Updates.
        string title = command.Title.Replace(Environment.NewLine, " ").Replace('\n', ' ');
        string resourcePath = GetResourcePath();
        // Only the base name of IconName is used and the extension becomes .svg, so start.png
        // loads Resources/start.svg.
        String iconName = Path.GetFileNameWithoutExtension(command.IconName) + ".svg";
        ICommand result = _factory.CreateCommand(title);
        result.ToolTip = title;
        result.StatusBarText = command.HelpText;
        result.SmallIconPath = Path.Combine(resourcePath, iconName);
        result.LargeIconPath = Path.Combine(resourcePath, iconName);
        // The task returned by the action is discarded, so the handler returns at once; a
        // definition without an action does nothing when executed.
        result.Executed += (_, _) => _ = (command.ExecuteAction?.Invoke());
        // Availability is read from the definition's delegates each time the host asks, so state
        // changes appear on the next check without re-registering.
        result.CheckAvailability += (_, args) =>
        {
            args.IsEnabled = command.IsEnabled;
            args.IsChecked = command.IsChecked;
        };
        return result;
    }
}
