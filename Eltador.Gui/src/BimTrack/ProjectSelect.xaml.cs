/*
 * Code-behind for the BimTrack project picker. Changes to visibility or DataContext fire the
 * Refresh command. Its handler cancels any running load and starts a new one through the view
 * model, each with its own CancellationTokenSource. Failures other than cancellation are shown in
 * a message box. Search text filters the list by hub or project name and highlights matches.
 * Clicking an item, or pressing Enter or Space on it, selects it and raises the Open command with
 * the selected project.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eltador.BimTrack.Integration;
using Eltador.BimTrack.Integration.DTOs;
using Eltador.Localization;

namespace Eltador.Gui.BimTrack
{
    public partial class ProjectSelect
    {
        /// <summary>
        /// Token source of the load in progress, or null when none is running.
        /// </summary>
        private CancellationTokenSource _refreshCancel;
        
        public ProjectSelectViewModel ViewModel => DataContext as ProjectSelectViewModel;

        public ProjectSelect()
        {
            InitializeComponent();

            IsVisibleChanged += RefreshOnPropertyChange;
            DataContextChanged += RefreshOnPropertyChange;

            // Cancel requests if the window is closed while loading
            Unloaded += (a, b) => { _refreshCancel?.Cancel(); };
        }

        private void RefreshOnPropertyChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Going through the Refresh command lets Refresh_CanExecute apply, so loads start only
            // while the control is visible and has a view model.
            NavigationCommands.Refresh.Execute(null, this);
        }

        private async Task RefreshProjectsAsync()
        {
            Cursor = Cursors.AppStarting;
            LoadingBar.Visibility = Visibility.Visible;

            // A local copy keeps this run's source, so the finally block disposes the right one
            // even after a newer refresh has replaced the field.
            var cancel = _refreshCancel = new CancellationTokenSource();

            try
            {
                await ViewModel.RefreshProjectsAsync(cancel.Token);
            }
            catch (OperationCanceledException) // Request was canceled
            {
            }
            catch (HttpRequestException e)
            {
                // Network failures append the exception message to the localized error text. Other
                // failures show the text alone.
                ShowErrorMessage(Eltador.Localization.BimTrack.ProjectSelect_Error_Body + "\n\n" + e.Message);
            }
            catch
            {
                ShowErrorMessage(Eltador.Localization.BimTrack.ProjectSelect_Error_Body);
            }
            finally
            {
                LoadingBar.Visibility = Visibility.Collapsed;
                ClearValue(CursorProperty);

                // The field is cleared only while it still holds this run's source. For example,
                // if refresh A is cancelled by refresh B, A's finally block leaves B's source in
                // place.
                if (_refreshCancel == cancel)
                {
                    _refreshCancel = null;
                }

                cancel.Dispose();
            }
        }

        private void ShowErrorMessage(string message)
        {
            // The message box is queued on the dispatcher rather than shown inline, so the finally
            // block hides the loading bar without waiting for the user to dismiss the box.
            Dispatcher.InvokeAsync(() =>
            {
                MessageBox.Show(message, Eltador.Localization.BimTrack.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsVisible && ViewModel != null;
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _refreshCancel?.Cancel();
            // Not awaited; RefreshProjectsAsync catches every exception itself.
            RefreshProjectsAsync();
            e.Handled = true;
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = ((TextBox) sender).Text;
            // Empty or whitespace-only text removes the filter and shows all projects.
            ProjectList.Items.Filter = string.IsNullOrWhiteSpace(text) ? null : (obj => FilterProject((ProjectViewModel) obj, text));
            Core.Gui.HighlightTextBlock.SetHighlightText(ProjectList, text);
        }

        private static bool FilterProject(ProjectViewModel project, string text)
        {
            // Case-insensitive ordinal substring match on either the hub name or the project name.
            return
                project.Hub.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) !=
                -1
                ||
                project.Project.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase)
                != -1;
        }

        private void ProjectItem_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectProject((ListBoxItem) sender);
            e.Handled = true;
        }

        private void ProjectItem_OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Space:
                    SelectProject((ListBoxItem) sender);
                    e.Handled = true;
                    break;
            }
        }

        private void SelectProject(ListBoxItem item)
        {
            // The list selection is set before Open is raised with ViewModel.SelectedProject as
            // its parameter.
            ProjectList.SelectedItem = (ProjectViewModel) item.Content;
            ApplicationCommands.Open.Execute(ViewModel.SelectedProject, this);
        }
    }
}
