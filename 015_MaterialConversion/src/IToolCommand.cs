/*
 * Bindable tool command: INotifyPropertyChanged lets bound UI follow the settable title, help
 * texts, icon, enabled and checked state, while Id, UniversalName and CommandType are read-only
 * and Execute runs it.
 */
using System;
using System.ComponentModel;

namespace MaterialConversion {
    public interface IToolCommand : INotifyPropertyChanged {
        Guid Id { get; }

        string UniversalName { get; }

        CommandKind CommandType { get; }

        string Title { get; set; }

        string HelpText { get; set; }

        string FixedHelpText { get; set; }

        string IconName { get; set; }

        bool IsEnabled { get; set; }

        bool IsChecked { get; set; }

        void Execute();
    }
}
