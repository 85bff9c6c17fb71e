/*
 * Dialog that lists CAD views grouped by document, with a checkbox per view, a "select all"
 * checkbox per document and a global one. Each selection handler picks its scope through
 * GetViewsForEvent: a group, one item's document, or every view. Before that, it pumps the
 * dispatcher until the view model's pending refresh finishes. The per-document checkboxes are
 * recorded as they load, keyed by document. After every list selection change they and the global
 * checkbox are recomputed as tri-state values. The dialog closes itself once a finished refresh
 * yields no views.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Eltador.Cad.Documents;
using Eltador.Gui.Screenshot;
using Eltador.Threading;

namespace Eltador.Gui.VrayScene
{
    public partial class VraySceneDialog
    {
        public static RoutedCommand ExportCommand { get; } = new RoutedCommand("Export",
            typeof(VraySceneDialog));

        /// <summary>
        /// Filled by ProjectSelectAll_Checkbox_Loaded and read by ViewsList_SelectionChanged. A
        /// later load for the same document replaces the earlier checkbox.
        /// </summary>
        private readonly Dictionary<ICadDocument, CheckBox> _viewCheckBoxes = new Dictionary<ICadDocument, CheckBox>();

        public VraySceneViewModel ViewModel { get; }

        public VraySceneDialog(VraySceneViewModel viewModel)
        {
            DataContext = ViewModel = viewModel;
            // Listens only to Views changes, through WPF's weak event manager, so the view model
            // does not keep this dialog alive.
            PropertyChangedEventManager.AddHandler(ViewModel, OnViewsChanged, nameof(VraySceneViewModel.Views));
            InitializeComponent();
        }

        private void OnViewsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Views is null while a refresh is running, and null?.Count == 0 is false, so only a
            // finished empty list closes the dialog. The close is queued rather than run inside
            // the change notification.
            if (ViewModel.Views?.Count == 0)
            {
                Dispatcher.InvokeAsync(Close);
            }
        }

        /// <summary>
        /// Opens the sender's context menu anchored to it and stops the event from routing further.
        /// </summary>
        private void CheckBox_Expanded(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        private void SelectFavorites_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var viewModel in GetViewsForEvent(e))
            {
                // Non-favorite views in scope are deselected, so the selection becomes exactly the
                // favorites.
                viewModel.IsSelected = viewModel.IsFavorite;
            }
        }

        private void SelectFavorites_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = GetViewsForEvent(e).Any(s => s.IsFavorite);
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The scope still comes from the command's original source, so it matches what the
            // checkbox would select.
            SelectAll_Checked(sender, e);
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var viewModel in GetViewsForEvent(e))
            {
                viewModel.IsSelected = true;
            }
        }

        private void SelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var viewModel in GetViewsForEvent(e))
            {
                viewModel.IsSelected = false;
            }
        }

        [SuppressMessage("ReSharper", "SuspiciousThisQualifier")]
        private void ProjectSelectAll_Checkbox_Loaded(object sender, RoutedEventArgs e)
        {
            // A group or item source yields one document. The default scope yields every document,
            // all mapped to this same checkbox.
            foreach (var document in GetViewsForEvent(e).Select(s => s.Document).Distinct())
            {
                _viewCheckBoxes[document] = (CheckBox)sender;
            }
        }

        /// <summary>
        /// The result is a lazy query over Views, evaluated when the caller enumerates it. A
        /// CollectionViewGroup's Name is cast to the document, so the list is expected to be
        /// grouped by Document.
        /// </summary>
        private IEnumerable<ViewItemRenderingViewModel> GetViewsForEvent(RoutedEventArgs e)
        {
            var sourceElement = (DependencyObject)e.OriginalSource;
            DispatcherUtilities.RunCurrentDispatcherUntilTaskCompletes(ViewModel.ViewUpdateTask);

            switch (sourceElement.GetValue(DataContextProperty))
            {
                case CollectionViewGroup group:
                    var currentProject = (ICadDocument)group.Name;
                    return ViewModel.Views.Where(v => v.Document == currentProject);

                case ViewItemRenderingViewModel viewItem:
                    var document = viewItem.Document;
                    return ViewModel.Views.Where(v => v.Document == document);

                default:
                    return ViewModel.Views;
            }
        }

        [SuppressMessage("ReSharper", "SuspiciousThisQualifier")]
        private void ViewsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel.Views != null)
            {
                foreach (var kvp in _viewCheckBoxes)
                {
                    // One distinct IsSelected value among a document's views becomes the checkbox
                    // value; otherwise the checkbox is indeterminate. For example, [true, false]
                    // gives two distinct values, so null, and a document with no views gives an
                    // empty array, also null.
                    kvp.Value.IsChecked = ViewModel.Views.Where(s => s.Document == kvp.Key).Select(s => s.IsSelected).Distinct().ToArray() is [var selected] ? selected : null;
                }
            }

            // Same rule one level up: all documents checked gives true, all unchecked gives false,
            // and any mix or indeterminate document gives null.
            SelectAllGlobalCheckBox.IsChecked = _viewCheckBoxes.Values.Select(cb => cb.IsChecked).Distinct().ToArray() is [var first] ? first : null;

            // The changed item becomes the current position, which View_PreviewMouseDown uses as
            // the anchor of a Shift range.
            var itemIndex = ViewsList.Items.IndexOf(e.AddedItems.Count > 0 ? e.AddedItems[0] : e.RemovedItems[0]);
            ViewsList.Items.MoveCurrentToPosition(itemIndex);
        }

        private void Export_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled only when the global checkbox is false; an indeterminate state still allows
            // export.
            e.CanExecute = SelectAllGlobalCheckBox.IsChecked != false;
        }

        private void Export_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The factory reads this true result to decide whether to collect the selected views.
            DialogResult = true;
            Close();
        }

        [SuppressMessage("ReSharper", "SuspiciousThisQualifier")]
        private void View_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Without Shift, the ListBox handles the click normally.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                return;
            }

            var startIndex = ViewsList.Items.CurrentPosition;
            var endIndex = ViewsList.ItemContainerGenerator.IndexFromContainer((ListBoxItem)sender);
            var currentIndex = endIndex;
            // Orders the range ascending while currentIndex keeps the clicked row. For example,
            // anchor 5 and click 2 gives rows 2..5, and the anchor becomes 2.
            if (startIndex > endIndex)
            {
                (startIndex, endIndex) = (endIndex, startIndex);
            }

            // Shift alone selects the range; Ctrl+Shift deselects it.
            var select = (Keyboard.Modifiers & ModifierKeys.Control) == 0;
            foreach (var index in Enumerable.Range(startIndex, endIndex - startIndex + 1))
            {
                ((ViewItemRenderingViewModel)ViewsList.Items[index]).IsSelected = select;
            }

            ViewsList.Items.MoveCurrentToPosition(currentIndex);
            // Marking it handled stops the ListBox's own click selection from overriding the range
            // just set.
            e.Handled = true;
        }
    }
}
