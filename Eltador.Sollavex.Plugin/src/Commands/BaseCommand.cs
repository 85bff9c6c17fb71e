/*
 * Base for toolbar commands: a fixed identity (Id, UniversalName, CommandType) plus display state
 * stored through the inherited SetProperty. Execute starts ExecuteAsync without awaiting it.
 * Subclasses override either ExecuteAsync overload, since the one taking arguments forwards to the
 * parameterless one by default. The text getters flatten line breaks on every read, so the fields
 * keep the raw text.
 */
using System;
using System.Threading.Tasks;
using Eltador.Async;
using Eltador.Sollavex.Plugin.Models;
using Unity;

namespace Eltador.Sollavex.Plugin.Commands
{
    public abstract class BaseCommand : ObservableObject, ICommand
    {
        protected BaseCommand(Guid id, string universalName, CommandType commandType)
        {
            Id = id;
            UniversalName = universalName;
            CommandType = commandType;
        }

        protected BaseCommand(Guid id, string universalName, CommandType commandType, ILogger logger)
            : this(id, universalName, commandType)
        {
            Logger = logger;
        }

        /// <summary>
        /// Unity sets this through property injection when the container builds the command.
        /// Without that, the logger stays null unless the four-argument constructor supplied one,
        /// which is why Execute calls Logger?.
        /// </summary>
        [Dependency]
        public ILogger Logger { get; set; }

        public Guid Id { get; }
        public string UniversalName { get; }
        public CommandType CommandType { get; }

        private string _title;

        public string Title
        {
            get => RemoveLineBreaks(_title);
            set => SetProperty(ref _title, value);
        }

        private string _helpText;

        public string HelpText
        {
            get => RemoveLineBreaks(_helpText);
            set => SetProperty(ref _helpText, value);
        }

        private string _fixedHelpText;

        public string FixedHelpText
        {
            get => RemoveLineBreaks(_fixedHelpText);
            set => SetProperty(ref _fixedHelpText, value);
        }

        private string _iconName;

        public string IconName
        {
            get => _iconName;
            set => SetProperty(ref _iconName, value);
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        private string[] _dropDownMenuItems = Array.Empty<string>();

        public string[] DropDownMenuItems
        {
            get => _dropDownMenuItems;
            set => SetProperty(ref _dropDownMenuItems, value);
        }

        private ulong _dropDownMenuSelection;

        public ulong DropDownMenuSelection
        {
            get => _dropDownMenuSelection;
            set => SetProperty(ref _dropDownMenuSelection, value);
        }

        /// <summary>
        /// The parameterless form tags the run with the command's own Id.
        /// </summary>
        public void Execute() => Execute(new ToolExecutedEventArgs(Id));

        /// <summary>
        /// The command runs on without the caller waiting; a failure is logged.
        /// </summary>
        public void Execute(ToolExecutedEventArgs args) => ExecuteAsync(args).FireAndForget(e => Logger?.LogException(e));

        protected virtual Task ExecuteAsync(ToolExecutedEventArgs args) => ExecuteAsync();

        private static string RemoveLineBreaks(string source)
        {
            // Null, empty and whitespace-only text all come back as an empty string, so bindings
            // never receive null.
            if (string.IsNullOrWhiteSpace(source))
            {
                return string.Empty;
            }

            // Environment.NewLine is replaced first so that a CRLF pair on Windows becomes one
            // space: "A\r\nB" gives "A B", not "A  B".
            return source.Replace(Environment.NewLine, " ").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// The default does nothing, so a command that overrides neither overload is a no-op.
        /// </summary>
        protected virtual Task ExecuteAsync() => Task.CompletedTask;
    }
}
