/*
 * Builds the plugin's Archicad menu and toolbar from a fixed, ordered list of commands and keeps
 * both in step with each command's state. Commands are stored by item index. The host's menu item
 * number is derived as index plus 32500, and the toolbar uses the bare index under resource 32400.
 * Execute maps a host click back to that index and runs the command without waiting for it. It
 * turns command failures into message boxes and logs every failure. UI initialisation in the host
 * waits until the first preferences-changed project notification. After DisableToolbarAfterCrash,
 * every click shows a crash message instead of running a command.
 */
using System.Runtime.InteropServices;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.Plugin.DependencyInjection;
using Eltador.Archicad.Plugin.UserInterface.Commands;
using Eltador.Async;
using Eltador.Localization;
using Eltador.Logging;
using Eltador.Threading;
using Microsoft.Extensions.DependencyInjection;
using CommandException = Eltador.Archicad.Plugin.UserInterface.Commands.ArchicadCommandException;

namespace Eltador.Archicad.Plugin.UserInterface;

public class ArchicadUiDefinition
{
    /// <summary>
    /// Base number for menu items: item index 3 becomes menu number 32503, and Execute subtracts
    /// the base again to get 3 back.
    /// </summary>
    private const int MenuResId = 32500;
    /// <summary>
    /// Toolbar resource passed with the bare item index when setting a toolbar item's enabled and
    /// checked states.
    /// </summary>
    private const int ToolbarResId = 32400;

    private readonly IHostApi _hostApi;
    private readonly ArchicadCommandFactory _commandFactory;
    private readonly ICadDispatcher _dispatcher;
    private readonly ILogger _logger;
    /// <summary>
    /// Keyed by item index. Separator slots take an index but get no entry, so the keys have gaps
    /// (1–3, 5–8, 10, 12–14, 16).
    /// </summary>
    private readonly Dictionary<int, CommandDefinition> _commands = new();

    /// <summary>
    /// Set by DisableToolbarAfterCrash; while it is set, every command shows the crash message
    /// instead of running.
    /// </summary>
    private bool _hasCrashed;

    public Dictionary<int, CommandDefinition> Commands => _commands;

    public ArchicadUiDefinition(
        IHostApi hostApi,
        ArchicadCommandFactory commandFactory,
        IArchicadProjectObserver projectObserver,
        ICadDispatcher dispatcher,
        ILogger logger)
    {
        _hostApi = hostApi;
        _commandFactory = commandFactory;
        _dispatcher = dispatcher;
        _logger = logger;

        // Local function so it can unsubscribe itself by name. The host UI is initialised on the
        // first preferences-changed notification, and all other notification ids are ignored.
        void OnProjectEventTriggered(object? sender, ProjectEventArgs e)
        {
            if (e.NotifId == ACWAPI_ProjectNotificationId.API_PrefsChangedNotification)
            {
                // Unsubscribing before InitializeUi means the UI is initialised once, not again on
                // every later preferences change.
                projectObserver.ProjectEventTriggered -= OnProjectEventTriggered;
                // A failed initialisation is logged as critical and shown as a warning box, and it
                // is not retried because the handler has already been removed.
                var errorCode = _hostApi.InitializeUi();
                if (errorCode != HostApiErrCode.NoError)
                {
                    logger.LogCritical($"Internal error in the ArchicadAPI while initializing the UI. Error code {errorCode}.");
                    _hostApi.ACWAPI_ShowSimpleMessageBox(
                        Localization.Archicad.Eltador_Initialization_GenericError_Body,
                        "",
                        Localization.Archicad.Eltador_Initialization_GenericError_Title,
                        ACWAPI_MessageBox.Type.MESSAGE_BOX_TYPE_WARNING);
                }
            }
        }

        projectObserver.ProjectEventTriggered += OnProjectEventTriggered;
    }

    /// <summary>
    /// Executes a command from the menu or toolbar
    /// </summary>
    /// <param name="menuId">The menu item's resource ID for menu commands, or the toolbar resource ID for toolbar commands. Values below <see cref="MenuResId"/> are toolbar commands, values above are menu commands.</param>
    /// <param name="menuItemIndex">The index of the menu or toolbar command to execute</param>
    public void Execute(short menuId, int menuItemIndex)
    {
        // Checked before any lookup, so after a crash no command runs at all, whatever was
        // clicked.
        if (_hasCrashed)
        {
            ShowProcessCrashedMessageBox();
            return;
        }

        // Menu clicks arrive as the menu number, for example 32505, and become item index 5.
        // Toolbar clicks keep the menuItemIndex they were given.
        if (menuId > MenuResId)
        {
            menuItemIndex = menuId - MenuResId;
        }

        // The index must be a registered key. A separator slot such as 4 or 9 has no entry in the
        // dictionary.
        _commands[menuItemIndex].ExecuteAsync()
            .FireAndForget(
                exception =>
                {
                    // ArchicadCommandException derives from ArchicadInternalException, so its case
                    // must come first. Swapped, command errors would fall into the generic error
                    // box and lose their own headline, title and severity.
                    switch (exception)
                    {
                        // A missing headline becomes an empty string and a missing title becomes
                        // the shared generic error title. The box type follows the exception's
                        // Severity.
                        case CommandException commandException:
                            _hostApi.ACWAPI_ShowSimpleMessageBox(
                                exception.Message,
                                commandException.Headline ?? "",
                                commandException.Title ?? Localization.Commands.Shared_GenericError_Title,
                                MapToMessageBoxType(commandException));
                            break;
                        // Other internal errors show their message in an error box with fixed
                        // captions. Any other exception type shows no box at all.
                        case ArchicadInternalException:
                            _hostApi.ACWAPI_ShowSimpleMessageBox(
                                exception.Message,
                                Localization.Commands.Shared_GenericError_Title,
                                "Eltador",
                                ACWAPI_MessageBox.Type.MESSAGE_BOX_TYPE_ERROR);
                            break;
                    }

                    // Runs after the switch, so every exception is logged, including ones that
                    // were already shown to the user.
                    _logger.LogException(exception);
                },
                true);
    }

    /// <summary>
    /// Create toolbar and menu items in Archicads UI.
    /// </summary>
    public void CreateToolbarAndMenu()
    {
        RegisterCommands();
    }

    /// <summary>
    /// Called when the renderer process ended abnormally: from then on every command shows the
    /// crash message instead of running.
    /// </summary>
    public void DisableToolbarAfterCrash()
    {
        _hasCrashed = true;
    }

    private void RegisterCommands()
    {
        // Counter shared by the commands and separators. It is pre-incremented, so the first
        // command gets index 1 and each separator uses up one index.
        var currentMenuItemIndex = 0;

        // A separator only advances the counter, so the next command's index is one higher than it
        // would otherwise be.
        void AddSeparator() => currentMenuItemIndex++;

        // The order of these calls fixes each command's index, and so its menu and toolbar
        // position. Inserting or moving a line shifts every later index.
        RegisterCommand(_commandFactory.Create<StartEltadorCommand>(), ++currentMenuItemIndex);
        RegisterCommand(_commandFactory.Create<EnableOrDisableLiveUpdatesCommand>(), ++currentMenuItemIndex);
        RegisterCommand(_commandFactory.Create<EnableOrDisableCameraSyncCommand>(), ++currentMenuItemIndex);
        AddSeparator();
        RegisterCommand(_commandFactory.Create<OpenAssetLibraryBrowserCommand>(), ++currentMenuItemIndex);
        RegisterCommand(_commandFactory.Create<OpenMaterialLibraryCommand>(), ++currentMenuItemIndex);
        RegisterCommand(_commandFactory.Create<OpenMaterialEditorDialogCommand>(), ++currentMenuItemIndex);
        RegisterCommand(_commandFactory.Create<OpenUploadsManagerCommand>(), ++currentMenuItemIndex);
        AddSeparator();
        RegisterCommand(_commandFactory.Create<OpenGeneralSettingsCommand>(), ++currentMenuItemIndex);
        AddSeparator();
        RegisterCommand(_commandFactory.Create<OpenFeedbackCommand>(), ++currentMenuItemIndex);
        RegisterCommand(_commandFactory.Create<OpenAboutCommand>(), ++currentMenuItemIndex);
        RegisterCommand(_commandFactory.Create<BuyEltadorCommand>(), ++currentMenuItemIndex);
        AddSeparator();
        RegisterCommand(_commandFactory.Create<OpenUserAreaCommand>(), ++currentMenuItemIndex);
    }

    private void RegisterCommand(CommandDefinition command, int itemIndex)
    {
        // The indexer overwrites, so registering two commands under the same index keeps only the
        // later one.
        Commands[itemIndex] = command;
        // Pushes the initial title, enabled state and checked state to the host before any change
        // event can arrive.
        UpdateMenuItem(command, (short)itemIndex);
        // Captures command and itemIndex, so every later CommandChanged re-pushes that command's
        // full state to the same menu and toolbar slot.
        command.CommandChanged += (_, _) => UpdateMenuItem(command, (short)itemIndex);
    }

    private void UpdateMenuItem(CommandDefinition command, short toolbarItemIndex)
    {
        // Menu text is single-line: a title such as "Live\nUpdates" is shown as "Live Updates".
        static string Sanitize(string text) => text.Replace("\n", " ");

        // Toolbar index 5 maps to menu item number 32505, the inverse of the subtraction in
        // Execute.
        var menuItemIndex = (short)(toolbarItemIndex + MenuResId);

        // update menu
        var menuFlags = command.IsEnabled ? API_MenuItemFlags.Normal : API_MenuItemFlags.Disabled;

        // Disabled and Checked combine: a command that is disabled and checked ends up with
        // Disabled | Checked. Normal acts as the neutral value here.
        menuFlags |= command.IsChecked ? API_MenuItemFlags.Checked : API_MenuItemFlags.Normal;

        // Each host call's error is logged and not thrown, so one failed call doesn't stop the
        // text and toolbar updates that follow.
        var errCode = _hostApi.ACWAPI_IO_SetMenuItemFlags(menuItemIndex, 1, menuFlags);

        if (errCode != HostApiErrCode.NoError)
        {
            _logger.LogError($"Failed to setup Eltador menu for {command.Title}: {errCode}.");
        }

        errCode = _hostApi.ACWAPI_IO_SetMenuItemText(menuItemIndex, 1, Sanitize(command.Title));

        if (errCode != HostApiErrCode.NoError)
        {
            _logger.LogError($"Failed to set menu item text for {command.Title}: {errCode}.");
        }

        // update toolbar
        errCode = _hostApi.ACWAPI_IO_SetToolBarItemIsEnabled(ToolbarResId, toolbarItemIndex, command.IsEnabled);

        if (errCode != HostApiErrCode.NoError)
        {
            _logger.LogError($"Failed to set Eltador menu item {command.Title} enabled.");
        }

        // Only toggle commands get a checked state on the toolbar. Plain commands update their
        // enabled state there and nothing else.
        if (command.IsToggleCommand)
        {
            errCode = _hostApi.ACWAPI_IO_SetToolBarItemIsChecked(ToolbarResId, toolbarItemIndex, command.IsChecked);

            if (errCode != HostApiErrCode.NoError)
            {
                _logger.LogError($"Failed to set checked state menu for {command.Title}.");
            }
        }
    }

    private void ShowProcessCrashedMessageBox()
    {
        // Formats the localized body with the brand name. The result is shown as an error box with
        // fixed captions.
        var failedToStartBody = string.Format(Localization.Feedback.ErrorReport_Defaults_Body, Constants.Archicad.BrandName);

        _hostApi.ACWAPI_ShowSimpleMessageBox(failedToStartBody, Localization.Feedback.StartupError_Feedback_Title, "Eltador", ACWAPI_MessageBox.Type.MESSAGE_BOX_TYPE_ERROR);
    }

    internal static ACWAPI_MessageBox.Type MapToMessageBoxType(CommandException exception)
    {
        // Translates the exception's Severity into the host's box type. Any value outside the
        // three defined levels throws ArgumentOutOfRangeException.
        return exception.Severity switch
        {
            CommandException.ErrorLevel.Info => ACWAPI_MessageBox.Type.MESSAGE_BOX_TYPE_INFORMATION,
            CommandException.ErrorLevel.Warning => ACWAPI_MessageBox.Type.MESSAGE_BOX_TYPE_WARNING,
            CommandException.ErrorLevel.Error => ACWAPI_MessageBox.Type.MESSAGE_BOX_TYPE_ERROR,
            _ => throw new ArgumentOutOfRangeException(exception.Severity.ToString())
        };
    }
}
