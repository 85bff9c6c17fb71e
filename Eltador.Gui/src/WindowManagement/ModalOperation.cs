using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui
{
    /// <summary>
    /// A long operation that blocks a window or panel while it runs: the element is covered by its
    /// <see cref="Title"/> and <see cref="Content"/> (e.g. a progress bar) and, when it can be
    /// cancelled, a cancel button. Set it on the element with <see cref="SetModalOperation"/>;
    /// clearing it uncovers the element.
    /// </summary>
    public class ModalOperation
    {
        public static readonly DependencyProperty ModalOperationProperty = DependencyProperty.RegisterAttached(
            "ModalOperation", typeof(ModalOperation), typeof(ModalOperation), new PropertyMetadata(null, OnModalOperationChanged));

        private OverlayAdorner _overlay;

        public ModalOperation(string title, object content, CancellationTokenSource cancellationTokenSource = null)
        {
            Title = title;
            Content = content;
            CancellationTokenSource = cancellationTokenSource;
        }

        public string Title { get; }

        public object Content { get; }

        /// <summary>
        /// Null when the operation cannot be cancelled.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; }

        public static ModalOperation GetModalOperation(DependencyObject element)
        {
            return (ModalOperation)element.GetValue(ModalOperationProperty);
        }

        /// <summary>
        /// Replaces the element's current operation; null clears it.
        /// </summary>
        public static void SetModalOperation(DependencyObject element, ModalOperation operation)
        {
            element.SetValue(ModalOperationProperty, operation);
        }

        public static void ClearModalOperation(DependencyObject element)
        {
            element.ClearValue(ModalOperationProperty);
        }

        /// <summary>
        /// Clears the operation only while it is still the element's current one.
        /// </summary>
        public static void ClearModalOperation(DependencyObject element, ModalOperation operation)
        {
            if (GetModalOperation(element) == operation)
            {
                ClearModalOperation(element);
            }
        }

        private static void OnModalOperationChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ModalOperation oldOperation)
            {
                oldOperation._overlay?.Remove();
                oldOperation._overlay = null;
            }
            if (e.NewValue is ModalOperation newOperation)
            {
                newOperation._overlay = OverlayAdorner.Show(element, newOperation.CreateView());
            }
        }

        private FrameworkElement CreateView()
        {
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, MinWidth = 200 };
            panel.Children.Add(new TextBlock { Text = Title, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            if (Content != null)
            {
                panel.Children.Add(new ContentPresenter { Content = Content });
            }
            if (CancellationTokenSource != null)
            {
                var cancel = new Button { Content = Localization.Miscellaneous.Generic_Cancel_Button, HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 75, Margin = new Thickness(0, 8, 0, 0) };
                cancel.Click += (sender, args) =>
                {
                    cancel.IsEnabled = false;
                    CancellationTokenSource.Cancel();
                };
                panel.Children.Add(cancel);
            }
            return panel;
        }
    }
}
