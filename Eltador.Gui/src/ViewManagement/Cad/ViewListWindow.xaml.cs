/*
 * Window code-behind that closes the view list once it loses activation, unless the view model
 * reports pending activities. When HasPendingActivities turns false again, the window activates
 * itself. _isClosing stops a second Close from being queued after closing has begun.
 */
namespace Eltador.Gui.ViewManagement.Cad
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Application = System.Windows.Application;

    /// <summary>
    /// Interaction logic for ViewListWindow.xaml
    /// </summary>
    public partial class ViewListWindow : InteropWindow
    {
        private bool _isClosing;

        private ViewListViewModel ViewModel => (ViewListViewModel)DataContext;

        public ViewListWindow()
        {
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            _isClosing = true;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // The subscription is weak and filtered to HasPendingActivities; a handler is
                // added on every change to a non-null DataContext.
                PropertyChangedEventManager.AddHandler(ViewModel, OnPendingActivitiesChanged, nameof(ViewListViewModel.HasPendingActivities));
            }
        }

        private void ViewListWindow_OnDeactivated(object sender, EventArgs e)
        {
            if (ViewModel?.HasPendingActivities == true)
            {
                return;
            }

            if (!_isClosing)
            {
                // InvokeAsync defers Close until after the Deactivated handler has returned.
                Dispatcher.InvokeAsync(Close);
            }
        }

        private void OnPendingActivitiesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ViewModel?.HasPendingActivities == false)
            {
                Dispatcher.Invoke(Activate);
            }
        }
    }
}
