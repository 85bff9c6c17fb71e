using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.Core.Gui;
using Eltador.Execution;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.Wizard;
using Eltador.Localization;
using Eltador.WebStandalone.Dto;
using Unity;

namespace Eltador.Gui.Uploads
{
    public partial class WebStandaloneReplaceWindow : InteropWindow
    {
        /// <summary>
        /// Shares the project property of WebStandaloneManagement and adds a change callback that
        /// keeps both lists in step.
        /// </summary>
        public static readonly DependencyProperty SelectedProjectProperty =
            WebStandaloneManagement.SelectedProjectProperty.AddOwner(typeof(WebStandaloneReplaceWindow), new PropertyMetadata(null, OnProjectChanged));

        public static readonly DependencyProperty TargetStandaloneProperty =
            DependencyProperty.Register(
                nameof(TargetStandalone),
                typeof(UserIdentifiedPackageDetails),
                typeof(WebStandaloneReplaceWindow),
                new PropertyMetadata(null));

        private IProcessProvider _processProvider;

        public UserIdentifiedPackageDetails SourceStandalone { get; }
        public WebStandaloneManagementViewModel ViewModel { get; }

        public string SelectedProject
        {
            get => (string)GetValue(SelectedProjectProperty);
            set => SetValue(SelectedProjectProperty, value);
        }

        private static void OnProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The selected standalone list is refreshed first so the project filter applies before
            // the project list is updated.
            var window = (WebStandaloneReplaceWindow)d;

            // this is necessary because of the way the search box is hooked up to the list box
            // search box triggers a refresh on all lists, which will auto-jump to the item with that matches the search query
            // while it does restore the selection (works with listbox indices)
            // apparently a change to the project is orthogonal to the design and does not restore the selection
            window.RefreshListBox(window.WebStandalonesList);

            // this is another indirect selection behavior that matches the project list with the project of the selected standalone
            // it's there, because if you target a standalone in a project, you probably want to continue replacing in that project
            if (window.ProjectsList.Items.Contains(e.NewValue))
            {
                // Only set when the project is still visible under the current search; otherwise
                // the selection would point at a filtered-out item.
                window.ProjectsList.SelectedItem = e.NewValue;
            }
        }

        public UserIdentifiedPackageDetails TargetStandalone
        {
            get => (UserIdentifiedPackageDetails)GetValue(TargetStandaloneProperty);
            set => SetValue(TargetStandaloneProperty, value);
        }

        [InjectionMethod]
        public void SetupDependencies(IProcessProvider processProvider)
        {
            _processProvider = processProvider;
        }

        public WebStandaloneReplaceWindow(UserIdentifiedPackageDetails sourceStandalone, WebStandaloneManagementViewModel viewModel)
        {
            SourceStandalone = sourceStandalone;
            DataContext = ViewModel = viewModel;

            // Dependencies are injected before InitializeComponent so that _processProvider is set
            // before any XAML event handler can use it.
            DependencyInjector.InjectDependencies(this);
            InitializeComponent();
        }

        private void Filter_WebStandalones(object sender, FilterEventArgs e)
        {
            var standalone = (UserIdentifiedPackageDetails)e.Item;
            // A standalone shows only when it belongs to the selected project and passes the
            // search. With no project selected, none pass unless a standalone's project is also
            // null.
            e.Accepted = standalone.ProjectName == SelectedProject
             && WebStandalone_MatchesUserSearch(standalone);
        }

        /// <remarks>
        /// Specifying the source standalone (or the source package) must not match because it is returned from replacing!
        /// </remarks>
        private bool WebStandalone_MatchesUserSearch(UserIdentifiedPackageDetails standalone)
        {
            // Compared by reference, so only the exact source instance is excluded from the list.
            if (standalone == SourceStandalone)
            {
                return false;
            }

            string searchTerm = TargetSearchBox.Text?.Trim();

            [SuppressMessage("Locale", "CA1307:Specify StringComparison for clarity", Justification = "Does not apply to WPF")]
            bool TextMatch(string s) => s.IndexOf(searchTerm, StringComparison.CurrentCultureIgnoreCase) != -1;

            // An empty or blank search matches everything.
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                // The id and project match on a substring, but the view link must match in full,
                // ignoring case.
                if (!TextMatch(standalone.Id.ToString())
                 && !TextMatch(standalone.ProjectName)
                 // to allow copy and pasteing from the standalone details
                 && !string.Equals(standalone.ViewLink, searchTerm, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private void Filter_Projects(object sender, FilterEventArgs e)
        {
            string project = (string)e.Item;
            UserIdentifiedPackageDetails[] projectStandalones = ViewModel.WebStandalones
                .Where(ws => ws.ProjectName == project)
                .ToArray();

            // Hides projects with no standalone that passes the search, which also hides a project
            // whose only entry is the source.
            e.Accepted = projectStandalones.Any(WebStandalone_MatchesUserSearch);
        }

        private void TargetSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Projects are refreshed before standalones so the standalone filter sees the project
            // list after filtering.
            RefreshListBox(ProjectsList);
            RefreshListBox(WebStandalonesList);

            // The "no match" message shows only when the text is an absolute URI and no project
            // survived the filter.
            InvalidUriMessage.Visibility = Uri.TryCreate(TargetSearchBox.Text, UriKind.Absolute, out _)
             && ProjectsList.Items.Count == 0 // search text became a valid URI && no standalone was found
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        private void RefreshListBox(ListBox listBox)
        {
            ((ICollectionView)listBox.ItemsSource).Refresh();
            if (listBox.SelectedIndex == -1)
            {
                // There should always be an item selected after refresh. We do not save the selected item and restore it, because that would prevent
                // a new item from matching the search term, e.g., when using the search box to find a project/standalone.
                // We are interested in a single standalone per project, so the first item in the standalones list is selected.
                if (listBox.Items.Count == 1 || listBox == WebStandalonesList)
                {
                    listBox.SelectedIndex = 0;
                }
            }
        }

        private void ProjectItem_Loaded(object sender, RoutedEventArgs e)
        {
            var item = (ListBoxItem)sender;
            // Re-syncs each container's selection as it loads, because a refresh can rebuild items
            // without keeping the bound selection.
            item.IsSelected = item.Content is string content && content == SelectedProject;
        }

        private void SelectTarget_CanAdvance(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TargetStandalone != null;
            // Marked handled only when blocked, so an allowed request can still reach outer
            // handlers.
            e.Handled = !e.CanExecute;
        }

        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Replace is enabled only on the confirm tab, which stops it from firing through the
            // keyboard shortcut on the selection tab.
            e.CanExecute = TargetStandalone != null
             && Tabs.SelectedItem == ConfirmReplace;
            e.Handled = true;
        }

        private async void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool? confirm = new ConfirmationDialog
            {
                Title = Localization.WebStandalone.Replace_Confirm_Title,
                Content = Localization.WebStandalone.Replace_Confirm_Body,
                ConfirmButtonContent = Miscellaneous.Generic_Replace_Button,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();

            if (confirm != true)
            {
                return;
            }

            // While the modal operation is set, Close_CanExecute returns false, so the window
            // cannot close mid-replace.
            ModalOperation.SetModalOperation(this, new ModalOperation(Localization.Panorama.Replace_Progress_Title,
                                                      new System.Windows.Controls.ProgressBar { IsIndeterminate = true }));
            try
            {
                // The result replaces the target, so the confirm tab shows the new upload's
                // details.
                TargetStandalone = await ViewModel.ReplaceStandaloneAsync(SourceStandalone, TargetStandalone);
                WizardTabs.SetIsCompleted(Tabs, true);
                // The user may still hit cancel, the standalone has already been replaced and can not be undone
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    ex.Message,
                    Miscellaneous.Generic_Replace_Button,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
            finally
            {
                // Always cleared, even after a failure, so Close works again.
                ModalOperation.ClearModalOperation(this);
            }
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ModalOperation.GetModalOperation(this) == null;
            e.Handled = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
            e.Handled = true;
        }

        private void Hyperlink_Navigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                _processProvider.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            e.Handled = true;
        }
    }
}
