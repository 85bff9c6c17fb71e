/*
 * Builds the plugin's two toolbars and a matching submenu from command objects resolved out of the
 * Unity container. Register creates both toolbars and the submenu, then CreateToolbars adds each
 * command type in a fixed order, with separators marking the groups. For every command,
 * CreateToolbarItems resolves an instance and wraps it in one MenuItem via CreateToolbarItem. It
 * adds that same item to the submenu and, when the command is visible, to a toolbar. Hidden
 * commands are watched through PropertyChanged and added to their toolbar through SafeExecution
 * once they turn visible.
 */
using Microsoft.Practices.Unity;
using System;
using System.ComponentModel;
using System.IO;

namespace LightEditing
{
    /// <summary>
    /// Creates the toolbar based on a versatile generic method.
    /// </summary>
    public class ToolbarRegistrar
    {
        private readonly IUnityContainer container;
        private readonly IOperationQueue plugin;
        private readonly InstallationLayout pluginSettings;
        private readonly Logger2 dialog;
        private readonly ILogger logger;

        public ToolbarRegistrar(IUnityContainer container, IOperationQueue plugin, InstallationLayout pluginSettings, Logger2 dialog, ILogger logger)
        {
            this.container = container;
            this.plugin = plugin;
            this.pluginSettings = pluginSettings;
            this.dialog = dialog;
            this.logger = logger;
        }

        /// <summary>
        /// Gets the icon path.
        /// </summary>
        /// <returns>Path to icons</returns>
        private string GetPluginIconPath()
        {
            // Returns the Path to the plugin icons
            return Path.Combine(pluginSettings.RootPath, StringTable.GetString2(2173));
        }

        /// <summary>
        /// Both toolbars and the submenu must exist before CreateToolbars runs, since every command
        /// is placed into them in one pass. The first toolbar and the submenu use the same
        /// string-table entry for their names.
        /// </summary>
        public void Register()
        {
            IToolbarCommand toolbar = FindCommand(StringTable.GetString2(2192));
            IToolbarCommand secondaryToolbar = FindCommand(StringTable.GetString2(2207));
            MenuContext menu = GetToolbar();
            CreateToolbars(toolbar, secondaryToolbar, menu);
        }

        /// <summary>
        /// Returns whatever plugin.CreateToolbar gives for the name; no search of existing toolbars
        /// happens here.
        /// </summary>
        internal IToolbarCommand FindCommand(string toolbarName)
        {
            return plugin.CreateToolbar(toolbarName);
        }

        /// <summary>
        /// Returns a submenu rather than a toolbar: the child of the menu built by MenuFactory.
        /// Every command lands here whatever its visibility.
        /// </summary>
        internal MenuContext GetToolbar()
        {
            return plugin.MenuFactory(StringTable.GetString2(2242)).SubMenu(StringTable.GetString2(2192));
        }

        /// <summary>
        /// The call order is the item order. Separators are added in pairs so the menu groups line
        /// up with the toolbar groups.
        /// </summary>
        private void CreateToolbars(IToolbarCommand toolbar, IToolbarCommand secondaryToolbar, MenuContext menu)
        {
            CreateToolbarItems<RenderToggleCommand>(toolbar, menu);
            CreateToolbarItems<RenderGroupCommandB>(toolbar, menu);
            CreateToolbarItems<RenderGroupCommandC>(toolbar, menu);
            CreateToolbarItems<RenderGroupCommandD>(toolbar, menu);
            CreateToolbarItems<CameraSyncButton>(toolbar, menu);

            toolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<StandaloneCommand>(toolbar, menu);

            toolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<SecondaryToolbarCommandA>(secondaryToolbar, menu);
            CreateToolbarItems<SecondaryToolbarCommandB>(secondaryToolbar, menu);
            CreateToolbarItems<SecondaryToolbarCommandC>(secondaryToolbar, menu);

            secondaryToolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<SecondaryToolbarCommandD>(secondaryToolbar, menu);
            CreateToolbarItems<SecondaryToolbarCommandE>(secondaryToolbar, menu);
            CreateToolbarItems<SecondaryToolbarCommandF>(secondaryToolbar, menu);
            CreateToolbarItems<SecondaryToolbarCommandG>(secondaryToolbar, menu);

            secondaryToolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<SecondaryToolbarCommandH>(secondaryToolbar, menu);
            CreateToolbarItems<SecondaryToolbarCommandI>(secondaryToolbar, menu);

            secondaryToolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<SecondaryToolbarCommandJ>(secondaryToolbar, menu);

            // A menu-only separator, because the next group switches from the secondary toolbar
            // back to the first toolbar while the menu carries on in one sequence.
            menu.AddSeparator();

            CreateToolbarItems<SecondaryActionButton>(toolbar, menu);
            CreateToolbarItems<ActionButtonCommand>(toolbar, menu);
            CreateToolbarItems<PrimaryActionButton>(toolbar, menu);

            toolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<MainToolbarCommandA>(toolbar, menu);

            toolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<MainToolbarCommandB>(toolbar, menu);

            toolbar.AddSeparator();
            menu.AddSeparator();

            CreateToolbarItems<MainToolbarCommandC>(toolbar, menu);
            CreateToolbarItems<MainToolbarCommandD>(toolbar, menu);
            CreateToolbarItems<MainToolbarCommandE>(toolbar, menu);
        }

        /// <summary>
        /// The toolbar and the menu share one MenuItem, so its Click, Validate and tooltip handlers
        /// serve both. A hidden command still goes into the menu at once; only its toolbar
        /// placement waits.
        /// </summary>
        private void CreateToolbarItems<TMenuType>(IToolbarCommand command, MenuContext menu) where TMenuType : IToolbarCommandBase
        {
            TMenuType item = container.Resolve<TMenuType>();
            MenuItem button = CreateToolbarItem(item);

            if (item.IsVisibleInToolbar)
            {
                command.AddItem(button);
            }
            else
            {
                // If a command is hidden we listen for property changes in case the command visibility changes at runtime
                item.PropertyChanged += OnVisibilityChanged;
            }

            menu.AddItem(button);

            // Local function capturing item, command and button, so each resolved command gets its
            // own handler. It unsubscribes itself on the first visible notification, so the button
            // is added to the toolbar at most once, even if visibility toggles again.
            void OnVisibilityChanged(object sender, PropertyChangedEventArgs eventArgs)
            {
                if (eventArgs.PropertyName == StringTable.GetString2(11259))
                {
                    if (item.IsVisibleInToolbar)
                    {
                        item.PropertyChanged -= OnVisibilityChanged;
                        plugin.SafeExecution(ShowButton);
                    }
                }
            }

            void ShowButton()
            {
                command.AddItem(button);
            }
        }

        private MenuItem CreateToolbarItem(IToolbarCommandBase item)
        {
            // Newlines are flattened so the name stays on one line. Environment.NewLine is
            // replaced with a string-table entry first, then any lone '\n' becomes a space, so a
            // title "Render\nAll" becomes "Render All".
            string commandName = item.Title.Replace(Environment.NewLine, StringTable.GetString2(2263)).Replace('\n', ' ');
            string iconPath = GetPluginIconPath();

            // Create the toolbar;
            MenuItem button = plugin.CreateToolbarItem(commandName);
            button.Title = commandName;
            button.HelpText = item.HelpText;
            // Both icon sizes use the same file: IconName joined to the icon folder under the
            // installation root.
            button.SmallIconPath = Path.Combine(iconPath, item.IconName);
            button.LargeIconPath = Path.Combine(iconPath, item.IconName);

            button.Click += (o, a) =>
            {
                Log.Debug(logger, string.Format(StringTable.GetString2(11296), ((object)item).GetType()));
                try
                {
                    // Only CommandException is caught and reported in a message box; any other
                    // exception propagates out of the click handler.
                    item.Execute();
                }
                catch (CommandException)
                {
                    dialog.ShowMessageBox(StringTable.GetString2(11327), StringTable.GetString2(11366));
                }
            };

            button.Validate += (o, a) =>
            {
                // Both states are read from the command each time the host validates the item,
                // rather than pushed to the item when they change.
                a.IsEnabled = item.IsEnabled;

                a.IsChecked = item.IsChecked;
            };

            // Update toolbar tooltip when property changes
            ((INotifyPropertyChanged)item).PropertyChanged += (o, e) =>
            {
                // Only the one property name compared below is handled: the help text is copied
                // again from the command through SafeExecution. All other notifications are
                // ignored.
                string propertyName = e.PropertyName;

                if (propertyName == StringTable.GetString2(11479))
                {
                    plugin.SafeExecution(() => button.HelpText = item.HelpText);
                    return;
                }
            };

            return button;
        }
    }
}
