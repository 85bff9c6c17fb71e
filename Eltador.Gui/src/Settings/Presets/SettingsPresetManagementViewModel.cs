/*
 * Backs the preset management dialog, listing the aggregator's presets grouped by document and
 * tracking a selected preset. The view model follows the aggregator's SettingsPresets, which is a
 * different list from the one the load view model uses. It rebuilds its list on every change. It
 * drops the selection once the selected preset is gone. Deletion goes through each preset view
 * model's own DeleteCommand.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Eltador.Gui.Grouping;
using Eltador.Utils.Concurrency;

namespace Eltador.Gui.Settings.Presets
{
    public partial class SettingsPresetManagementViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly SettingsPresetAggregator _settingsPresetAggregator;
        private readonly ILogger _logger;
        private readonly IInteractionProvider _interactionProvider;
        private IReadOnlyCollection<GroupViewGroupItem> _settingsInDocuments;
        private GroupViewItem _selectedItem;

        public SettingsPresetManagementViewModel(SettingsPresetAggregator settingsPresetAggregator,
            IInteractionProvider interactionProvider, ILogger logger)
        {
            _interactionProvider = interactionProvider;
            _logger = logger;
            _settingsPresetAggregator = settingsPresetAggregator;
            // Weak subscription, so the aggregator does not keep this view model alive.
            PropertyChangedEventManager.AddHandler(_settingsPresetAggregator, SettingsPresetsChanged,
                nameof(SettingsPresetAggregator.SettingsPresets));
            SettingsPresetsChanged(null, null);

            // The Delete key or command binds to DeleteSelectedPreset.
            CommandBindings = new CommandBindingCollection()
            {
                new CommandBinding(ApplicationCommands.Delete, (sender, args) => DeleteSelectedPreset()),
            };
        }

        IInteractionProvider IDialogViewModel.InteractionProvider => _interactionProvider;

        public IReadOnlyCollection<GroupViewGroupItem> SettingsInDocuments
        {
            get { return _settingsInDocuments; }
            private set { SetField(ref _settingsInDocuments, value); }
        }

        public GroupViewItem SelectedItem
        {
            get { return _selectedItem; }
            set { SetField(ref _selectedItem, value); }
        }

        public CommandBindingCollection CommandBindings { get; }


        private void SettingsPresetsChanged(object sender, System.EventArgs e)
        {
            // Each group holds its presets in Items, and the selection refers to one of those
            // inner items.
            SettingsInDocuments =
                new System.Collections.ObjectModel.ObservableCollection<GroupViewGroupItem>(_settingsPresetAggregator
                    .SettingsPresets);
            // The groups are flattened before the check, so a preset that was deleted or moved out
            // of every group clears the selection. A null selection also fails Contains and is set
            // to null again.
            if(!SettingsInDocuments.SelectMany(sid=>sid.Items).Contains(SelectedItem))
                SelectedItem = null;
        }

        /// <summary>
        /// A null container is ignored. A Value that is not a SettingsPresetViewModel throws at the
        /// cast. The command is awaited only when it reports that it can execute.
        /// </summary>
        public async Task DeleteSettingsPresetAsync(GroupViewItem settingsPresetContainer)
        {
            if(settingsPresetContainer == null)
                return;
            var settingsPreset = (SettingsPresetViewModel)settingsPresetContainer.Value;
            if(settingsPreset.DeleteCommand.CanExecute(null))
                await settingsPreset.DeleteCommand.ExecuteAsync();
        }
    }
}
