namespace App
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using Autodesk.Revit.UI;

    using Eltador.Common;
    using Eltador.Revit.Plugin;
    using Eltador.Revit.Plugin.Host;

    /// <summary>
    /// Represents the base class for a user interface of the Eltador Revit add-In.
    /// </summary>
    public abstract class RibbonPluginBase
    {
        /// <summary>
        /// Gets the URI of the knowledgebase.
        /// </summary>
        protected const string KnowledgebaseUrl = "https://www.product.example/knowledgebase/";

        /// <summary>
        /// A backing field for <see cref="Dispatcher"/>
        /// </summary>
        private readonly Dispatcher dispatcher;
        
        /// <summary>
        /// A Backing field for <see cref="DefaultHelp"/>
        /// </summary>
        private readonly ContextualHelp defaultHelp;

        /// <summary>
        /// Captures the dispatcher of the constructing thread; property-change handlers later
        /// marshal ribbon updates onto it, so the base must be constructed on the UI thread.
        /// </summary>
        protected RibbonPluginBase()
        {
            this.dispatcher = Dispatcher.CurrentDispatcher;

            //// This url is the default for every button/button group
            this.defaultHelp = new ContextualHelp(ContextualHelpType.Url, "https://www.product.example/revit_webhelp");
        }

        /// <summary>
        /// Gets the current dispatcher.
        /// </summary>
        protected Dispatcher Dispatcher => this.dispatcher;

        /// <summary>
        /// Gets the default contextual help
        /// </summary>
        protected ContextualHelp DefaultHelp => this.defaultHelp;

        public static string LookupText = "https://www.product.example/knowledgebase/knowledgebase/";

        /// <summary>
        /// Registers the ribbon of this add-In.
        /// </summary>
        /// <param name="application">The application to register the ribbon with.</param>
        /// <param name="commandFactory">The factory providing the commands.</param>
        public abstract void RegisterRibbon(UIControlledApplication application, ICommandFactory commandFactory);

        /// <summary>
        /// Creates a bitmap image from the specified file name in the add-In directory.
        /// </summary>
        /// <param name="fileName">The file name within the plugin directory.</param>
        /// <returns>A new bitmap image.</returns>
        protected BitmapImage LoadIcon(string fileName)
        {
            // Icons are read from the "res" folder under the plugin root, and the combined path
            // must be absolute for this Uri kind.
            return new BitmapImage(new Uri(Path.Combine(EltadorRevitPlugin.PluginRootPath, "res", fileName), UriKind.Absolute));
        }

        /// <summary>
        /// Creates push button data for a command
        /// </summary>
        /// <param name="command">The command to use.</param>
        /// <param name="name">The internal command name.</param>
        /// <param name="text">The name displayed on the user interface.</param>
        /// <param name="icon">The large icon to use.</param>
        /// <returns>A new instance of <see cref="PushButtonData"/>.</returns>
        protected PushButtonData CreatePushButtonData(Command command, string name, string text, string icon)
        {
            // Revit instantiates the command by assembly and class name on click, so the command
            // object itself is not kept by the button.
            var data = new PushButtonData(name, text, command.AssemblyName, command.ClassName) { LargeImage = this.LoadIcon(icon) };

            // Without an availability class Revit applies its default rule for when the button is
            // enabled.
            if (command.AvailabilityName != null)
            {
                data.AvailabilityClassName = command.AvailabilityName;
            }

            return data;
        }

        /// <summary>
        /// Creates push button data for a command
        /// </summary>
        /// <param name="name">The internal command name.</param>
        /// <param name="command">The command to use.</param>
        /// <param name="button">The button to bind this command to.</param>
        /// <param name="clientCommand">The <see cref="Command"/> you want to bind with this button.</param>
        /// <returns>A new instance of <see cref="PushButton"/>.</returns>
        protected PushButton CreateButton(string name, ButtonDefinition command, PulldownButton button, Command clientCommand)
        {
            var commandInfo = this.CreateCommandInfo(name, command);
            return this.AddButton(commandInfo, command, button, clientCommand);
        }

        /// <summary>
        /// Creates push button data for a command
        /// </summary>
        /// <param name="name">The internal command name.</param>
        /// <param name="command">The command to use.</param>
        /// <param name="panel">The panel to bind the push button to.</param>
        /// <param name="clientCommand">The <see cref="Command"/> you want to bind with this button.</param>
        /// <returns>A new instance of <see cref="PushButton"/>.</returns>
        protected PushButton CreateButton(string name, ButtonDefinition command, RibbonPanel panel, Command clientCommand)
        {
            var commandInfo = this.CreateCommandInfo(name, command);
            return this.AddButton(commandInfo, command, panel, clientCommand);
        }

        /// <summary>
        /// Creates a command information structure from a specified name and command.
        /// </summary>
        /// <param name="name">The internal command name.</param>
        /// <param name="command">The command to use.</param>
        /// <returns>A new instance of <see cref="ButtonInfo"/>.</returns>
        private ButtonInfo CreateCommandInfo(string name, ButtonDefinition command)
        {
            return new ButtonInfo(name)
            {
                Text = command.Title,
                IconName = command.IconName,
                ToolTip = command.HelpText
            };
        }

        /// <summary>
        /// Creates push button data for a command
        /// </summary>
        /// <param name="commandInfo">The command info which holds information about the push button to create.</param>
        /// <param name="command">The command to use.</param>
        /// <param name="button">The button to bind this command to.</param>
        /// <param name="clientCommand">The <see cref="Command"/> you want to bind with this button.</param>
        /// <returns>A new instance of <see cref="PushButton"/>.</returns>
        protected PushButton AddButton(ButtonInfo commandInfo, ButtonDefinition command, PulldownButton button, Command clientCommand)
        {
            var data = CreatePushButtonData(clientCommand, commandInfo.Name, commandInfo.Text, commandInfo.IconName);

            // The cast assumes the pulldown returns a push button for push button data.
            var item = (PushButton)button.AddPushButton(data);

            item.ToolTip = commandInfo.ToolTip;
            // Every button in a pulldown shares the same default help entry.
            item.SetContextualHelp(DefaultHelp);

            // Binding happens after the tooltip is set, so the command's current HelpText replaces
            // the ButtonInfo tooltip immediately.
            this.BindWithCommand(command, item);

            return item;
        }


        /// <summary>
        /// Creates push button data for a command
        /// </summary>
        /// <param name="commandInfo">The command info which holds information about the push button to create.</param>
        /// <param name="command">The command to use.</param>
        /// <param name="panel">The panel to bind the push button to.</param>
        /// <param name="clientCommand">The <see cref="Command"/> you want to bind with this button.</param>
        /// <returns>A new instance of <see cref="PushButton"/>.</returns>
        protected PushButton AddButton(ButtonInfo commandInfo, ButtonDefinition command, RibbonPanel panel, Command clientCommand)
        {
            var data = CreatePushButtonData(clientCommand, commandInfo.Name, commandInfo.Text, commandInfo.IconName);

            // Here the tooltip and help are handed to the factory instead of being set on the item
            // afterwards.
            var item = (PushButton)RibbonFactory.AddItem(panel, data, DefaultHelp, commandInfo.ToolTip);

            this.BindWithCommand(command, item);

            return item;
        }

        /// <summary>
        /// Synchronizes the state of the command interface with the specified element.
        /// </summary>
        /// <param name="command">The command to bind with the specified element.</param>
        /// <param name="item">The element to bind with the specified command.</param>
        private void BindWithCommand(ButtonDefinition command, RibbonItem item)
        {
            ((INotifyPropertyChanged)command).PropertyChanged += (sender, arg) =>
            {
                // Property names are matched as literal strings, so a renamed property on the
                // definition silently stops updating the button.
                switch (arg.PropertyName)
                {
                    case "IsEnabled":
                        // Change notifications may come from any thread; ribbon items are updated
                        // only through the captured dispatcher, asynchronously.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            item.Enabled = command.IsEnabled;
                            // Makes WPF re-query CanExecute on bound commands after the enabled
                            // state changes.
                            CommandManager.InvalidateRequerySuggested();
                        }));
                        break;
                    case "IsVisibleInToolbar":
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            item.Visible = command.IsVisibleInToolbar;
                        }));
                        break;
                    case "HelpText":
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            item.ToolTip = command.HelpText;
                        }));
                        break;
                }
            };

            // Initial state is copied synchronously, since the handler only reacts to later
            // changes; the handler is never removed, so the item is updated for the command's
            // lifetime.
            item.Enabled = command.IsEnabled;
            item.Visible = command.IsVisibleInToolbar;
            item.ToolTip = command.HelpText;
        }
    }
}
