/*
 * Code-behind for a modal dialog where the user searches for an address, picks a geocoding
 * suggestion and then imports site context through its view model. The view model is the
 * DataContext and receives query, suggestion and reset actions, and its QueryError event makes the
 * dialog show an error message. Return, Tab and the apply command use the highlighted suggestion
 * when there is one, and otherwise the typed query. Import shows renderer progress and waits for
 * the CAD block. It then hides and minimizes the dialog, runs the cancellable import and closes,
 * or on failure restores the dialog and shows it modally with the error.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Eltador.Core.Gui;
using Eltador.Gui.Progress;
using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;
using Eltador.Localization;
using Eltador.SiteContext;
using Eltador.SiteContext.Geocoding;

namespace Eltador.Gui.SiteContext
{
    public partial class SiteContextImportDialog : InteropWindow
    {
        public static readonly RoutedCommand ImportCommand = new RoutedCommand("Import", typeof(SiteContextImportDialog));

        /// <summary>
        /// Called twice per import, giving separate progress objects for the renderer progress
        /// window and for the CAD block.
        /// </summary>
        private readonly Func<IProgressInfo> _progressInfoFactory;
        private readonly IRendererProgressWindowFactory _rendererProgressWindowFactory;
        private readonly RendererWindowHostCadBlocker _rendererWindowHostCadBlocker;

        /// <summary>
        /// Fails with a cast exception if DataContext is replaced by another type, and yields null
        /// if it is cleared.
        /// </summary>
        public SiteContextImportDialogViewModel ViewModel => (SiteContextImportDialogViewModel)DataContext;

        public SiteContextImportDialog(
            SiteContextImportDialogViewModel viewModel,
            Func<IProgressInfo> progressInfoFactory,
            IRendererProgressWindowFactory rendererProgressWindowFactory,
            RendererWindowHostCadBlocker rendererWindowHostCadBlocker)
        {
            _progressInfoFactory = progressInfoFactory;
            _rendererProgressWindowFactory = rendererProgressWindowFactory;
            _rendererWindowHostCadBlocker = rendererWindowHostCadBlocker;
            // The view model is assigned before InitializeComponent, so bindings built from the
            // markup find it as soon as they are created.
            DataContext = viewModel;
            viewModel.QueryError += OnQueryError;
            InitializeComponent();
        }

        private void OnQueryError(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Plays a warning sound, then shows a modal message with localized title and body and
            // a single OK button; the exception carried in e is not displayed.
            System.Media.SystemSounds.Exclamation.Play();
            SharedDialogs.ShowDialog(this, Eltador.Localization.SiteContext.QueryError_Title, Eltador.Localization.SiteContext.QueryError_Body, w => SharedDialogs.GetOkButton(w));
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            if (!(FindName("SearchBoxPopup") is Popup popup) || !popup.IsOpen)
            {
                return;
            }

            // Moving HorizontalOffset by a tiny amount and straight back leaves the net offset
            // unchanged but makes the popup recompute its placement, so it follows the window
            // after a layout pass.
            var delta = 1e-05;
            popup.HorizontalOffset += delta;
            popup.HorizontalOffset -= delta;
        }

        private void AddressTextblock_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlock)sender;
            var address = ViewModel.Address;

            // Only called once address is non-null and Road is set. For house number "12" and road
            // "Main St" it gives "12 Main St", and with no house number just the road.
            Run FormatStreetAddress()
            {
                return address.Housenumber != null ? new Run($"{address.Housenumber} {address.Road}") : new Run(address.Road ?? string.Empty);
            }

            // Cleared before the null check, so a missing address leaves the block empty instead
            // of showing stale text.
            textBlock.Inlines.Clear();
            if (address is null)
            {
                return;
            }

            // A house number without a road is dropped, because the street line depends on Road
            // alone.
            if (address.Road != null)
            {
                textBlock.Inlines.Add(FormatStreetAddress());
                textBlock.Inlines.Add(Environment.NewLine);
            }

            if (GeocodingResultParser.TryGetCityData(address, out var postCodeAndCity))
            {
                textBlock.Inlines.Add(postCodeAndCity);
                textBlock.Inlines.Add(Environment.NewLine);
            }

            if (address.Country != null)
            {
                // The country is the last line, so it gets no trailing newline and is set in a
                // smaller font.
                var countryRun = new Run($"{address.Country}") { FontSize = 12 };
                textBlock.Inlines.Add(countryRun);
            }
        }

        private void ApplyQuery_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyQuery();
        }

        private void SearchBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // The key is not marked handled, so Tab still goes on to its normal focus handling
            // after the query is applied.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                ApplyQuery();
            }
        }

        private void ApplyQuery()
        {
            // A selected suggestion takes precedence over the raw text in the search box.
            if (TryApplyingSearchSuggestion()) return;

            // no search suggestion selected
            ViewModel.ApplyQuery();
        }

        /// <returns><c>true</c>, if a search suggestion was successfully selected. Otherwise <c>false</c>.</returns>
        private bool TryApplyingSearchSuggestion()
        {
            // False when the list is empty or the selection is not an address suggestion,
            // including when nothing is selected.
            if ((SuggestionList.Items.Count <= 0) ||
                !(SuggestionList.SelectedItem is AddressSuggestionViewModel selectedItem))
            {
                return false;
            }

            ViewModel.ApplySearchSuggestion(selectedItem.GeoLocationAddress);
            return true;
        }

        private void SuggestionList_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // New suggestions start with the first entry selected, so Return applies the top match
            // by default.
            SuggestionList.SelectedIndex = 0;
        }

        private void SuggestionList_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // scroll suggestion list on up/down
            if (e.Key == Key.Up && SuggestionList.SelectedIndex > 0)
            {
                // Up stops at index 0 and Down stops at the last index; at either end the key is
                // left unhandled for default processing.
                SuggestionList.SelectedIndex--;
                SuggestionList.ScrollIntoView(SuggestionList.SelectedItem);
                e.Handled = true;
            }
            else if (e.Key == Key.Down && SuggestionList.SelectedIndex < SuggestionList.Items.Count - 1)
            {
                SuggestionList.SelectedIndex++;
                SuggestionList.ScrollIntoView(SuggestionList.SelectedItem);
                e.Handled = true;
            }
        }

        private void SuggestionItem_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on the preview event, so the suggestion is applied before the list item handles
            // the click; the sender must be a ListBoxItem whose DataContext is an address
            // suggestion.
            var suggestionViewModel = (AddressSuggestionViewModel)((ListBoxItem)sender).DataContext;
            ViewModel.ApplySearchSuggestion(suggestionViewModel.GeoLocationAddress);
        }

        private void ResetLink_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ResetModelLocation();
        }

        private void SearchBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only reacts while the search box itself has keyboard focus.
            if (!(Keyboard.FocusedElement is FrameworkElement focusedElement) || focusedElement != SearchBox)
            {
                return;
            }

            // When the view model wants the popup open but it is closed, the queued UpdateTarget
            // reapplies the bound value after the current mouse event finishes, reopening the
            // popup.
            if (ViewModel.IsSearchBoxPopupOpen && !SearchBoxPopup.IsOpen)
            {
                _ = Dispatcher.InvokeAsync(() =>
                {
                    SearchBoxPopup.GetBindingExpression(Popup.IsOpenProperty)?.UpdateTarget();
                });
            }
        }

        private void Import_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A non-null disabled reason disables the command; with no view model the expression
            // resolves to null, so it stays enabled.
            e.CanExecute = ViewModel?.ImportDisabledReason is null;
            e.Handled = true;
        }

        private async void Import_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Kept so the window can be restored after being minimized if the import fails.
            var originalWindowState = WindowState;

            try
            {
                var progressInfo = _progressInfoFactory();
                var cancellationTokenSource = new CancellationTokenSource();

                progressInfo.SetProgress(0, Eltador.Localization.SiteContext.Import_Progress_Title);
                // Attaching the source lets the progress UI cancel the import through the token
                // passed below.
                progressInfo.SetCancellationTokenSource(cancellationTokenSource);

                var cadBlockingProgressInfo = _progressInfoFactory();
                cadBlockingProgressInfo.SetIndeterminate(Eltador.Localization.SiteContext.Import_Progress_Title);
                try
                {
                    _rendererProgressWindowFactory.ShowProgress(progressInfo);
                    // The dialog stays visible until the CAD block is in place, and only then is
                    // hidden and minimized for the import.
                    await _rendererWindowHostCadBlocker.BlockCadAsync(cadBlockingProgressInfo);
                    Hide();
                    WindowState = WindowState.Minimized;
                    await ViewModel.ImportAsync(progressInfo, cancellationTokenSource.Token);
                    Close();
                }
                finally
                {
                    // Both progress objects are completed and the token source disposed before any
                    // outer catch runs, whether the import succeeded, was cancelled or failed.
                    progressInfo.Complete();
                    cadBlockingProgressInfo.Complete();
                    cancellationTokenSource.Dispose();
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled import closes the dialog without reporting an error.
                Close();
            }
            catch (AggregateException aggregateException) when (aggregateException.Flatten().InnerExceptions.OfType<OperationCanceledException>().Any())
            {
                // An aggregate exception that wraps a cancellation anywhere in it counts as a
                // cancellation too.
                Close();
            }
            catch (Exception exception)
            {
                // The message box is owned by this dialog and queued so it appears over it once
                // restoration has started the modal loop.
                _ = Dispatcher.InvokeAsync(() => MessageBox.Show(this, exception.Message, Eltador.Localization.SiteContext.Import_ImportFailed_Title, MessageBoxButton.OK, MessageBoxImage.Hand));

                try
                {
                    // ShowDialog can throw InvalidOperationException, for instance on a window
                    // that is still visible; that is ignored, and the queued message still
                    // appears.
                    WindowState = originalWindowState;
                    ShowDialog();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
