/*
 * Lists the selected project's web standalones and runs the delete, replace and select-all
 * commands on them. Dependencies are injected before InitializeComponent; SetupDependencies,
 * marked as the injection method, stores the logger and makes the view model the DataContext. Each
 * Loaded refreshes the view model. The list's collection view keeps only items whose ProjectName
 * equals SelectedProject and is refreshed whenever that property changes. Delete asks for
 * confirmation and covers the control with a modal progress bar while the view model works;
 * replace opens a modal window that shares the same view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.Gui.Bootstrapping;
using Eltador.WebStandalone.Dto;
using Unity;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// The web standalones of the selected project: open, delete, replace.
    /// </summary>
    public partial class WebStandaloneManagement : UserControl
    {
        /// <summary>
        /// Changing the project re-filters the list. The default null matches only items whose
        /// ProjectName is null.
        /// </summary>
        public static readonly DependencyProperty SelectedProjectProperty = DependencyProperty.Register(
            "SelectedProject", typeof(string), typeof(WebStandaloneManagement), new PropertyMetadata(null, OnSelectedProjectChanged));

        private ILogger _logger;

        public WebStandaloneManagement()
        {
            DependencyInjector.InjectDependencies(this);
            InitializeComponent();
            // Loaded fires again each time the control re-enters the visual tree, so the list is
            // refreshed each time. Failures are only logged, and the list keeps what it showed
            // before.
            Loaded += async (_, _) =>
            {
                try
                {
                    await ViewModel.RefreshAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, "Could not load the web standalones");
                }
            };
        }

        public WebStandaloneManagementViewModel ViewModel { get; private set; }

        public string SelectedProject
        {
            get => (string)GetValue(SelectedProjectProperty);
            set => SetValue(SelectedProjectProperty, value);
        }

        [InjectionMethod]
        public void SetupDependencies(WebStandaloneManagementViewModel viewModel, ILogger logger)
        {
            DataContext = ViewModel = viewModel;
            _logger = logger;
        }

        private static void OnSelectedProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The null check covers a change before the list exists, and the type test skips an
            // ItemsSource that is not a collection view.
            if (((WebStandaloneManagement)d).WebStandalonesList?.ItemsSource is ICollectionView view)
            {
                view.Refresh();
            }
        }

        private void Filter_WebStandalones(object sender, FilterEventArgs e)
        {
            // The match uses string ==, so it is exact and case-sensitive.
            e.Accepted = ((UserIdentifiedPackageDetails)e.Item).ProjectName == SelectedProject;
        }

        private void Standalone_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete and Replace are enabled only for a standalone parameter; Handled stops the
            // query from routing further.
            e.CanExecute = e.Parameter is UserIdentifiedPackageDetails;
            e.Handled = true;
        }

        private async void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var standalone = (UserIdentifiedPackageDetails)e.Parameter;
            bool? confirm = new ConfirmationDialog
            {
                Title = Localization.Miscellaneous.Generic_Delete_Button,
                Content = standalone.ProjectName,
                ConfirmButtonContent = Localization.Miscellaneous.Generic_Delete_Button,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
            // A closed dialog (null) and a declined one (false) both cancel the delete.
            if (confirm != true)
            {
                return;
            }

            // Covers the control with an indeterminate progress bar while the delete is awaited.
            ModalOperation.SetModalOperation(this, new ModalOperation(Localization.Miscellaneous.Generic_Delete_Button, new ProgressBar { IsIndeterminate = true }));
            try
            {
                await ViewModel.DeleteStandaloneAsync(standalone);
            }
            catch (Exception ex)
            {
                // The error is shown to the user, not logged.
                MessageBox.Show(Window.GetWindow(this), ex.Message, Localization.Miscellaneous.Generic_Delete_Button, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The cover is removed after success and after failure alike.
                ModalOperation.ClearModalOperation(this);
            }
        }

        private void Replace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The window gets the same view model and the current project, and it blocks until
            // closed.
            new WebStandaloneReplaceWindow((UserIdentifiedPackageDetails)e.Parameter, ViewModel)
            {
                Owner = Window.GetWindow(this),
                SelectedProject = SelectedProject
            }.ShowDialog();
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WebStandalonesList.SelectAll();
            // Marked handled so the command does not route further.
            e.Handled = true;
        }
    }
}
