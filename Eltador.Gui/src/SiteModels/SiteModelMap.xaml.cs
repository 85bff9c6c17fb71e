/*
 * Code-behind for a map control bound to a site model import dialog's view model. Each new
 * DataContext gets a weak subscription to LocationResultApplied, and the map centre follows the
 * view model's current geo location. Buttons re-centre the map or reset the import area around
 * that location.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Eltador.Common.Process;
using Eltador.Gui.Bootstrapping;
using Eltador.SiteModels;
using Unity;

namespace Eltador.Gui.SiteModels
{
    public partial class SiteModelMap
    {
        private IProcessProvider _processProvider;

        public SiteModelMap()
        {
            this.InitializeComponent();
            DependencyInjector.InjectDependencies(this);
            DataContextChanged += SiteModelMap_DataContextChanged;
        }

        public SiteModelImportDialogViewModel ViewModel => (SiteModelImportDialogViewModel)this.DataContext;

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var process = _processProvider.Run(e.Uri.ToString());
            // Marking the event handled keeps WPF from navigating itself, so the link opens only
            // through the process provider.
            e.Handled = true;
        }

        [InjectionMethod]
        public void SetupDependencies(IProcessProvider processProvider)
        {
            _processProvider = processProvider;
        }

        private void SiteModelMap_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // The weak subscription keeps the view model from holding this control alive; the
                // direct call centres the map at once instead of waiting for the first event.
                WeakEventManager<SiteModelImportDialogViewModel, EventArgs>.AddHandler((SiteModelImportDialogViewModel)e.NewValue, nameof(SiteModelImportDialogViewModel.LocationResultApplied), OnLocationResultsApplied);
                OnLocationResultsApplied(this, EventArgs.Empty);
            }
        }

        private void OnLocationResultsApplied(object sender, EventArgs e)
        {
            Map.CentrePoint = this.ViewModel.Parameters.CurrentGeoLocation;
        }

        private void CanDecreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            // Zoom level 12 is the floor: at 13 zooming out is allowed, at 12 it is not.
            e.CanExecute = Map.ZoomLevel > 12;
            e.Handled = true;
        }

        private void GoToLocation_OnClick(object sender, RoutedEventArgs e)
        {
            Map.CentrePoint = this.ViewModel.Parameters.CurrentGeoLocation;
            e.Handled = true;
        }

        private void FitToLocation_OnClick(object sender, RoutedEventArgs e)
        {
            // Only the import area is reset here; the map centre is not moved.
            ViewModel.Parameters.AreaCenter = ViewModel.Parameters.CurrentGeoLocation;
            ViewModel.Parameters.AreaSize = SiteModelImportParameters.DefaultSize;
            ViewModel.Parameters.AreaRotation = 0;
            ViewModel.Parameters.CadModelRotation = 0;
            e.Handled = true;
        }
    }
}
