/*
 * Code-behind for a WPF panel that lists presets, filters them by a search box and passes every
 * preset action to PresetsPanelViewModel, whose async methods do the work. Selecting a list item
 * activates that preset and shows a delayed busy overlay. A two-state tab control swaps a label
 * for an inline name editor when a preset is created, and Begin/EndPresetModificationOperation on
 * the view model mark that editing phase. Duplicate, save, reset, delete, import and rename arrive
 * as routed commands. Each failure goes through HandlePresetException to a message box, and
 * _duplicatedId carries a freshly duplicated preset over to its renamer once that renamer loads.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.Core;
using Eltador.EltadorSettings;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.ValidationRule;
using Eltador.Gui.WindowManagement;
using Eltador.Localization;
using Eltador.Threading;
using Microsoft.Win32;
using Unity;

namespace Eltador.Gui.Settings.Presets
{
    public partial class PresetsPanel
    {
        /// <summary>
        /// Each filter is a "display name|pattern" pair in the Win32 file dialog format, with the
        /// pattern built from the extension constants below, for example "*.json".
        /// </summary>
        private static readonly string ImportPresetsFilter =
            $"{VisualSettings.ImportPreset_VisualSettingsPresets_Name}|*{PresetExtension}";
        private static readonly string ImportLegacySettingsFilter =
            $"{VisualSettings.ImportPreset_LegacySettings_Name}|*{LegacySettingsExtension}";
        /// <summary>
        /// Offers both extensions in one entry by joining the patterns with a semicolon, giving
        /// "*.json;*.xml".
        /// </summary>
        private static readonly string ImportAllFormatsFilter =
            $"{VisualSettings.ImportPreset_AllSupportedFormats_Name}|*{PresetExtension};*{LegacySettingsExtension}";

        /// <summary>
        /// Static readonly initializers run in textual order, so this field must stay below the
        /// three parts it concatenates; otherwise they would still be null when it is built.
        /// </summary>
        private static readonly string ImportFilter =
            $"{ImportAllFormatsFilter}" +
            $"|{ImportPresetsFilter}" +
            $"|{ImportLegacySettingsFilter}";

        private static readonly string SavePresetToFileFilter = $"{VisualSettings.Preset_SaveToFile_Filename}|*{PresetExtension}";

        private const string PresetExtension = ".json";
        private const string LegacySettingsExtension = ".xml";

        public static RoutedCommand DuplicatePresetCommand { get; } = new RoutedCommand("DuplicatePreset", typeof(PresetsPanel));
        public static RoutedCommand SavePresetAsFileCommand { get; } = new RoutedCommand("SavePresetAsFile", typeof(PresetsPanel));
        public static RoutedCommand ResetPresetToDefaultCommand { get; } = new RoutedCommand("ResetPresetToDefault", typeof(PresetsPanel));
        public static RoutedCommand DeletePresetCommand { get; } = new RoutedCommand("DeletePreset", typeof(PresetsPanel));
        public static RoutedCommand ImportPresetCommand { get; } = new RoutedCommand("ImportPreset", typeof(PresetsPanel));

        /// <summary>
        /// Resource key under which the XAML declares the ItemUniqueValidationRule that the
        /// constructor configures.
        /// </summary>
        public const string NewPresetUniqueNameRule = "NewPresetUniqueNameRule";

        /// <summary>
        /// Id of the preset produced by the last successful duplicate, held until its PresetRenamer
        /// loads and starts renaming it.
        /// </summary>
        private Guid? _duplicatedId;
        public PresetsPanelViewModel ViewModel { get; }

        /// <summary>
        /// Called through the container by InjectDependencies; the view model reaches the panel
        /// only through DataContext.
        /// </summary>
        [InjectionMethod]
        public void SetupDependencies(PresetsPanelViewModel viewModel)
        {
            DataContext = viewModel;
        }

        public PresetsPanel()
        {
            this.InjectDependencies();

            // ViewModel is read back from DataContext, which SetupDependencies set, so
            // InjectDependencies must run before this line.
            ViewModel = (PresetsPanelViewModel)DataContext;

            // FindResource below needs the XAML resources, so InitializeComponent has to run
            // before the validation rule is looked up.
            InitializeComponent();

            // Assigning the ViewModel here instead of statically in XAML so that we can also initialize the AllItems collection
            var uniqueValidationRule = (ItemUniqueValidationRule)FindResource(NewPresetUniqueNameRule);
            // Handing over the live preset collection lets the uniqueness check also see presets
            // added after construction.
            uniqueValidationRule.AllItems = ViewModel.Presets;
            uniqueValidationRule.EqualityComparer = new PresetRenamer.PresetComparer();

            // Resource leak prevention - the view is expected to be unloaded (=> make sure nothing holds a strong reference to this window)
            Unloaded += (_, _) =>
            {
                ViewModel?.Dispose();
                DataContext = null;
            };
        }

        private void PresetsSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter handler is attached to the sorted view each time the search text changes;
            // PresetCollection_OnFilter then decides per item.
            var presetCollection = FindResource(SortedPresetsCollectionViewSource) as CollectionViewSource;
            presetCollection!.Filter += PresetCollection_OnFilter;
        }

        public const string SortedPresetsCollectionViewSource = "SortedPresetsCollectionViewSource";
        private void PresetCollection_OnFilter(object sender, FilterEventArgs e)
        {
            var preset = (PresetViewModel)e.Item;
            // Items whose name does not contain the search text are hidden; an empty search
            // accepts every preset.
            e.Accepted = SearchQueryContainsPresetName(preset.Name);
        }

        private bool SearchQueryContainsPresetName(string name)
        {
            // Tests whether the name contains the query, ignoring case in the current culture.
            // Example: query "dar" keeps "Dark mode", while query "light" rejects it because
            // IndexOf returns -1.
            return string.IsNullOrEmpty(PresetsSearch.Text) || (name.IndexOf(PresetsSearch.Text, StringComparison.CurrentCultureIgnoreCase) != -1);
        }

        private async void PresetsList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added PresetViewModel matters; a change that adds nothing, such as
            // clearing the selection, leaves the active preset alone.
            var newlySelected = e.AddedItems.OfType<PresetViewModel>().FirstOrDefault();
            
            if (newlySelected == null)
            {
                return;
            }

            ViewModel.SelectedPreset = newlySelected;

            // Debounce the assignment of the modal operation to prevent the flicker caused by it.
            // We show the modal operation after a delay (if we finish sooner it's never shown) and clean it up always thereafter.
            var cts = new CancellationTokenSource();
            var token = cts.Token;
            // The continuation runs on the UI thread and only if the 200 ms delay ran to
            // completion, so an activation that finishes sooner never shows the overlay.
            var assignOperationTask = Task.Delay(200, token).ContinueWith(_ =>
            {
                ModalOperation.SetModalOperation(
                    this,
                    new ModalOperation(
                        VisualSettings.Preset_Activate_Button,
                        new ProgressBar() { IsIndeterminate = true },
                        null));
            }, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

            try
            {
                // Awaiting here resumes on the UI thread, so the finally block can touch the
                // overlay and the token source directly.
                await ViewModel.UpdateActivePresetAsync();
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.Preset_Activate_Button);
            }
            finally
            {
                // Cancelling also stops a continuation that is queued but has not started, because
                // the same token was passed to ContinueWith.
                cts.Cancel(); // cancel delay in case it has not completed yet

                // The token source is disposed only after the continuation task has reached a
                // final state, so it is never disposed while still in use.
                assignOperationTask.ContinueWith(_ =>
                {
                    cts.Dispose();
                });

                // Clearing runs in all cases; if the overlay was never set this is simply a clear
                // with nothing shown.
                ModalOperation.ClearModalOperation(this);
            }
        }

        private void ListBoxItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Mark the item of the currently selected preset as selected on load
            var listBoxItem = (ListBoxItem)sender;
            // List items can be created after the selection was set in the view model, so each
            // item marks itself selected when it loads as the current preset.
            if (listBoxItem.Content is PresetViewModel { } listBoxItemPreset && listBoxItemPreset == ViewModel.SelectedPreset)
            {
                listBoxItem.IsSelected = true;
            }
        }

        private void PresetsPanel_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (PresetsList.SelectedItem != null)
            {
                PresetsList.ScrollIntoView(PresetsList.SelectedItem);
            }
        }

        private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The tab control acts as a two-state switch: creation is allowed only while the label
            // tab is shown and the view model permits a new preset.
            e.CanExecute = CreatePresetTabs?.SelectedItem == CreatePresetLabel
                           && ViewModel?.CanCreateNewPreset == true;
        }

        private void New_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ShowCreatePresetTextBox();
        }

        private void ShowCreatePresetTextBox()
        {
            var presetName = ViewModel.GetNextValidPresetName();
            // A throwaway view model, seeded with the next free name, backs the text box so
            // validation can run against it.
            var viewModel = new PresetViewModel(new PresetReference(), null){Name = presetName};
            CreatePresetTextBox.DataContext = viewModel;
            CreatePresetTabs.SelectedItem = CreatePresetEditGrid;

            // Focus is deferred through the dispatcher at Input priority so that it is set after
            // the tab switch has been processed.
            Dispatcher.BeginInvoke(new Action(() => { CreatePresetTextBox.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);

            // Paired with EndPresetModificationOperation in HideCreatePresetTextBox; while this is
            // in progress the text box keeps keyboard focus.
            ViewModel.BeginPresetModificationOperation();
        }

        private void HideCreatePresetTextBox()
        {
            CreatePresetTabs.SelectedItem = CreatePresetLabel;
            CreatePresetTextBox.Text = string.Empty;
            ViewModel.EndPresetModificationOperation();
        }

        private void CreatePresetTextBox_OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!ViewModel.PresetModificationOperationInProgress)
            {
                return;
            }

            // Focus may move only to the creation list item itself or to an element under it; any
            // other target is cancelled by handling the event, which keeps focus in the text box.
            if (!(e.NewFocus == CreatePresetListItem || VisualTreeHelperExtension.TryFindAncestor<ListBoxItem>((DependencyObject)e.NewFocus, out var focusedListItem) && focusedListItem == CreatePresetListItem))
            {
                e.Handled = true;
                return;
            }
        }

        private async void PresetList_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels creation and discards the typed name.
            if (e.Key == Key.Escape)
            {
                HideCreatePresetTextBox();
                e.Handled = true;
                return;
            }

            // Return is ignored while the name fails validation, for example when it duplicates an
            // existing preset under PresetRenamer.PresetComparer.
            if (e.Key != Key.Return || Validation.GetHasError(CreatePresetTextBox))
            {
                return;
            }

            var name = CreatePresetTextBox.Text.Trim();
            // If the new name would be hidden by the current search (search "dark", new name
            // "Light"), the search is cleared so that the created preset shows up.
            if (!SearchQueryContainsPresetName(name))
            {
                PresetsSearch.Text = null;
            }

            ModalOperation.SetModalOperation(
                this,
                new ModalOperation(
                    VisualSettings.CreatePreset_Text,
                    new ProgressBar() { IsIndeterminate = true },
                    null));
            try
            {
                await ViewModel.CreateNewPresetAsync(name);
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.CreatePreset_Text);
            }
            finally
            {
                ModalOperation.ClearModalOperation(this);
            }

            // The editor closes even when creation failed; the error has already been shown by
            // then.
            HideCreatePresetTextBox();
        }

        private void ListBox_OnPreviewRightMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Prevent the listbox from opening the context menu on item right-click. Context menu for an item should only open when hovering a preset.
            e.Handled = true;
        }

        /// <summary>
        /// The command parameter must be the preset Guid; the cast throws on anything else.
        /// </summary>
        private async void DuplicatePresetCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var duplicated = await ViewModel.DuplicatePresetAsync((Guid)e.Parameter);
                // Remembered so that PresetRenamer_OnLoaded can put the copy straight into rename
                // mode once its list item appears.
                _duplicatedId = duplicated.Id;
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.Preset_Duplicate_Button);
            }
        }

        private void PresetRenamer_OnLoaded(object sender, RoutedEventArgs e)
        {
            var presetRenamer = (PresetRenamer)sender;
            // Each renamer checks this on load; the id is cleared after the first match so that
            // renaming starts only once.
            if (_duplicatedId.HasValue && presetRenamer.ViewModel.Id == _duplicatedId)
            {
                presetRenamer.BeginRenaming();
                _duplicatedId = null;
            }
        }

        private async void SavePresetAsFileCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var preset = (PresetViewModel)e.Parameter;

            // The suggested file name is the preset name plus ".json", so "Dark" becomes
            // "Dark.json".
            var sfd = new SaveFileDialog
            {
                FileName = preset.Name + PresetExtension,
                Filter = SavePresetToFileFilter,
                AddExtension = true,
            };
            // ShowDialog returns a nullable bool; both false and null mean the user cancelled, so
            // nothing is saved.
            if (sfd.ShowDialog() != true)
            {
                return;
            }

            try
            {
                await ViewModel.SavePresetToFileAsync(preset.Id, sfd.FileName);
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.PresetSave_Title);
            }
        }

        private async void ResetPresetToDefaultCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                await ViewModel.ResetPresetToDefaultAsync((Guid)e.Parameter);
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.Preset_Reset_Button);
            }
        }

        private void DeletePresetCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Handling the event stops further routing. The count check keeps the last remaining
            // preset from being deleted: a count of 1 disables the command.
            e.Handled = true;
            e.CanExecute = ViewModel.Presets.Count > 1;
        }

        private async void DeletePresetCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var preset = (PresetViewModel)e.Parameter;
            try
            {
                // Only an explicit Ok from the dialog counts as confirmation. The dialog runs
                // inside the try, so a failure to show it is reported like a delete error.
                var confirmed = SharedDialogs.ShowDialog(
                                    Window.GetWindow(this),
                                    VisualSettings.DeletePreset_Title,
                                    string.Format(VisualSettings.DeletePreset_Body, preset.Name),
                                    window => SharedDialogs.GetOkCancelButtons(window, VisualSettings.Preset_Delete_Button)) == Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Ok;
                if (!confirmed)
                {
                    return;
                }

                await ViewModel.DeletePresetAsync(preset.Id);
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.Preset_Delete_Button);
            }
        }

        private async void ImportPresetCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = ImportFilter,
                FilterIndex = 0, // Select all supported formats by default
                Multiselect = false,
            };

            if (ofd.ShowDialog() != true)
            {
                return;
            }

            try
            {
                await ViewModel.ImportPresetAsync(ofd.FileName);
            }
            catch (Exception ex)
            {
                // Import passes its own body text, which replaces the generic message for
                // exceptions that have no specific message.
                HandlePresetException(ex, VisualSettings.PresetImport_ErrorOccurred_Title, VisualSettings.PresetImport_ErrorOccurred_Body);
            }
        }

        private void PresetRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Renaming is enabled only when the parameter is a PresetReference carrying the id and
            // the new name.
            e.CanExecute = e.Parameter is PresetReference;
        }

        private void PresetRename_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var preset = (PresetReference)e.Parameter;
            try
            {
                var task = ViewModel.RenamePresetAsync(preset.Id, preset.Name);
                // Keeps the dispatcher processing messages while the rename runs, so this
                // synchronous handler returns only after the task has finished.
                DispatcherUtilities.RunCurrentDispatcherUntilTaskCompletes(task);
                if (task.IsFaulted)
                {
                    // A faulted task wraps its error in an AggregateException; its inner exception
                    // is unwrapped so the type-based message selection can match it.
                    HandlePresetException(task.Exception.InnerException, VisualSettings.Preset_Rename_Button);
                }
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.Preset_Rename_Button);
            }
        }

        private void HandlePresetException(Exception ex, string operationName, string genericMessageOverride = null)
        {
            // The arms are tested from top to bottom and the first matching type wins. Write and
            // read errors name the preset and the affected document, an IOException shows its own
            // message, and anything else falls back to the override or the shared generic text.
            string message = ex switch
            {
                PresetWriteException writeException => string.Format(VisualSettings.Preset_WriteError_Body, writeException.Preset.Name, writeException.Document.Name),
                PresetReadException readException => string.Format(VisualSettings.Preset_ReadError_Body, readException.Preset.Name, readException.Document.Name),
                System.IO.IOException ioException => ioException.Message,
                _ => genericMessageOverride ?? Localization.Commands.Shared_GenericError_Title
            };

            // Parented to the panel's window so the message box stays modal to it.
            MessageBox.Show(Window.GetWindow(this), message, operationName, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private async void ConfirmCreation_OnClick(object sender, RoutedEventArgs e)
        {
            var name = CreatePresetTextBox.Text.Trim();
            // Same flow as pressing Return in the textbox, including the check for validation
            // errors before creating.
            if (Validation.GetHasError(CreatePresetTextBox))
            {
                return;
            }

            if (!SearchQueryContainsPresetName(name))
            {
                PresetsSearch.Text = null;
            }

            ModalOperation.SetModalOperation(
                this,
                new ModalOperation(
                    VisualSettings.CreatePreset_Text,
                    new ProgressBar() { IsIndeterminate = true },
                    null));
            try
            {
                await ViewModel.CreateNewPresetAsync(name);
            }
            catch (Exception ex)
            {
                HandlePresetException(ex, VisualSettings.CreatePreset_Text);
            }
            finally
            {
                ModalOperation.ClearModalOperation(this);
            }

            // As with Return, the editor closes whether or not creation succeeded.
            HideCreatePresetTextBox();
            e.Handled = true;
        }

        private void CancelCreation_OnClick(object sender, RoutedEventArgs e)
        {
            // Same teardown as pressing Escape: clears the name and ends the modification
            // operation.
            HideCreatePresetTextBox();
            e.Handled = true;
        }
    }
}
