/*
 * Code-behind for the site model import window, wiring address display, search-suggestion keyboard
 * and mouse handling, and the import command to the view model held in DataContext. Typed searches
 * and suggestion picks both end in view model calls, with a selected suggestion taking precedence
 * over the raw query. Importing shows a renderer progress window, waits for the CAD blocker, hides
 * and minimizes this window, awaits the view model import and then closes. Cancellation also
 * closes the window, while any other failure restores the window and shows the exception message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Eltador.Gui.Progress;
using Eltador.Gui.Renderer;
using Eltador.Localization;

namespace Eltador.Gui.SiteModels {
    public partial class SiteModelImportDialog : InteropWindow {
        public static readonly RoutedCommand ImportCommand = new RoutedCommand("Import", typeof(SiteModelImportDialog));

        private readonly Func<IProgressInfo> _progressInfoFactory;
        private readonly IRendererProgressWindowFactory _rendererProgressWindowFactory;
        private readonly RendererWindowHostCadBlocker _rendererWindowHostCadBlocker;

        public SiteModelImportDialog(SiteModelImportDialogViewModel viewModel,
            Func<IProgressInfo> progressInfoFactory,
            IRendererProgressWindowFactory rendererProgressWindowFactory,
            RendererWindowHostCadBlocker rendererWindowHostCadBlocker) {

            _progressInfoFactory = progressInfoFactory;
            _rendererProgressWindowFactory = rendererProgressWindowFactory;
            _rendererWindowHostCadBlocker = rendererWindowHostCadBlocker;
            // ViewModel casts DataContext, so it must hold this view model type; setting it before
            // InitializeComponent lets elements built from XAML inherit it as they load.
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// A null DataContext yields null, while any other type throws InvalidCastException.
        /// </summary>
        public SiteModelImportDialogViewModel ViewModel => (SiteModelImportDialogViewModel) DataContext;

        private void OnLayoutUpdated(object sender, System.EventArgs e) {
            if (FindName("SearchBoxPopup") is Popup popup) {
                if (popup.IsOpen) {
                    // Shifting the offset by a negligible amount and back makes an open popup
                    // recompute its placement after each layout pass without visibly moving it.
                    const double delta = 0.00001;
                    popup.HorizontalOffset += delta;
                    popup.HorizontalOffset -= delta;
                }
            }
        }

        // Gotta work around two limitations here:
        // No "Run" inline in XAML and no multiline text
        private void AddressTextblock_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Rebuilds the block from the current ViewModel.Address on every data context change:
            // street line, city line, then a smaller country line.
            var textBlock = (TextBlock) sender;
            var address = ViewModel.Address;

            // Housenumber "12" and Road "Main St" give "12 Main St"; without a house number only
            // the road is shown.
            Run FormatStreetAddress() {
                return address.Housenumber == null
                    ? new Run(address.Road ?? "")
                    : new Run(address.Housenumber + " " + address.Road);
            }

            // Clearing before the null check keeps a previous address from lingering once the
            // address becomes null.
            textBlock.Inlines.Clear();
            if (address == null) return;

            // FormatStreetAddress is only reached when a road exists, so a house number alone is
            // never shown.
            if (address.Road != null) {
                textBlock.Inlines.Add(FormatStreetAddress());
                textBlock.Inlines.Add(System.Environment.NewLine);
            }

            if (GeocodingResultParser.TryGetCityData(address, out var cityData)) {
                textBlock.Inlines.Add(cityData);
                textBlock.Inlines.Add(System.Environment.NewLine);
            }

            // As the last line, the country gets no trailing newline.
            if (address.Country != null) {
                var run = new Run(address.Country ?? "") {
                    FontSize = 12
                };
                textBlock.Inlines.Add(run);
            }
        }

        private void ApplyQuery_Execute(object sender, ExecutedRoutedEventArgs e) {
            ApplyQuery();
        }

        private void SearchBox_OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return || e.Key == Key.Tab)
                ApplyQuery();
        }
        /// <summary>
        /// Return, Tab and the command all come here; ViewModel.ApplyQuery runs only when the list
        /// is empty or has no selected suggestion.
        /// </summary>
        private void ApplyQuery() {
            if (TryApplyingSearchSuggestion())
                return;
            ViewModel.ApplyQuery();
        }

        private bool TryApplyingSearchSuggestion() {
            if (SuggestionList.Items.Count > 0 && SuggestionList.SelectedItem is AddressSuggestionViewModel suggestionViewModel) {
                ViewModel.ApplySearchSuggestion(suggestionViewModel.GeoLocationAddress);
                return true;
            }
            return false;
        }

        private void SuggestionList_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Preselecting the first suggestion whenever new data arrives lets Return or Tab apply
            // the top suggestion directly.
            SuggestionList.SelectedIndex = 0;
        }

        private void SuggestionList_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            // Up stops at index 0 and Down at the last item; marking the key handled keeps it from
            // reaching later handlers.
            if (e.Key == Key.Up && SuggestionList.SelectedIndex > 0) {
                SuggestionList.SelectedIndex--;
                SuggestionList.ScrollIntoView(SuggestionList.SelectedItem);
                e.Handled = true;
            }
            else if (e.Key == Key.Down && SuggestionList.SelectedIndex < SuggestionList.Items.Count - 1) {
                SuggestionList.SelectedIndex++;
                SuggestionList.ScrollIntoView(SuggestionList.SelectedItem);
                e.Handled = true;
            }
        }

        private void SuggestionItem_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The sender must be a ListBoxItem whose DataContext is an AddressSuggestionViewModel,
            // or the casts throw.
            var suggestionViewModel = (AddressSuggestionViewModel)((System.Windows.Controls.ListBoxItem) sender).DataContext;
            ViewModel.ApplySearchSuggestion(suggestionViewModel.GeoLocationAddress);
        }

        private void ResetLink_OnClick(object sender, RoutedEventArgs e) {
            ViewModel.ResetModelLocation();
        }

        private void SearchBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            //Reopen the popup on clicks if a query is active
            if (System.Windows.Input.Keyboard.FocusedElement is FrameworkElement && System.Windows.Input.Keyboard.FocusedElement == SearchBox) {
                // Re-reading the IsOpen binding from the view model on the dispatcher, after the
                // click is processed, reopens a popup that closed while the view model still wants
                // it open.
                if (ViewModel.IsSearchBoxPopupOpen && !SearchBoxPopup.IsOpen) {
                    var _ = Dispatcher.InvokeAsync(() => {
                        var expression = SearchBoxPopup.GetBindingExpression(Popup.IsOpenProperty);
                        expression?.UpdateTarget();
                    });
                }
            }
        }

        private void Import_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // A null ViewModel also counts as enabled, since null equals null here.
            e.CanExecute = ViewModel?.ImportDisabledReason == null;
            e.Handled = true;
        }

        private async void Import_Executed(object sender, ExecutedRoutedEventArgs e) {
            // Kept so a failed import can restore the window after it was minimized.
            var windowStateBeforeImport = WindowState;

            try {
                var progressReporter = _progressInfoFactory();
                // Its token goes to ImportAsync, so cancelling through the reporter reaches the
                // import; it is disposed in the inner finally.
                var tokenSource = new CancellationTokenSource();
                progressReporter.SetProgress(0, Eltador.Localization.SiteModels.Import_Progress_Title);
                progressReporter.SetCancellationTokenSource(tokenSource);

                // A separate indeterminate reporter is used for the CAD blocker, apart from the
                // import's own progress.
                var cadBlockerProgressReporter = _progressInfoFactory();
                cadBlockerProgressReporter.SetIndeterminate(Eltador.Localization.SiteModels.Import_Progress_Title);

                try {
                    _rendererProgressWindowFactory.ShowProgress(progressReporter);
                    await _rendererWindowHostCadBlocker.BlockCadAsync(cadBlockerProgressReporter);

                    // Hiding happens only after CAD blocking has finished.
                    Hide();

                    // Taskbar buttons get disabled when the main window only gets hidden, as it otherwise still receives messages
                    WindowState = WindowState.Minimized;

                    await ViewModel.ImportAsync(progressReporter, tokenSource.Token);

                    Close();
                }
                finally {
                    // Runs on success, cancellation and failure alike, before the outer handlers
                    // run.
                    progressReporter.Complete();
                    cadBlockerProgressReporter.Complete();

                    tokenSource.Dispose();
                }
            }
            catch (OperationCanceledException) {
                Close();
            }
            catch (System.AggregateException aggregateException) when (aggregateException.Flatten().InnerExceptions.OfType<OperationCanceledException>().Any()) {
                Close();
            }
            catch (System.Exception exception) {
                // An InvalidOperationException from ShowDialog is ignored so the error message box
                // is still shown.
                try {
                    WindowState = windowStateBeforeImport;
                    ShowDialog();
                }
                catch (System.InvalidOperationException) {
                }

                var result = MessageBox.Show(this, exception.Message, Eltador.Localization.SiteModels.Import_ImportFailed_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
