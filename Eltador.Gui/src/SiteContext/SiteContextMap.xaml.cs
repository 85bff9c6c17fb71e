/*
 * Code-behind for the site context map. It gets a process provider by dependency injection, and
 * whenever a view model becomes the DataContext it subscribes weakly to LocationResultApplied,
 * then centres the map on the current location straight away. Button handlers recentre the map or
 * reset the area to its defaults, the zoom-out command stays enabled only above level 12, and
 * links open through the process provider.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Eltador.Execution;
using Eltador.Gui.Bootstrapping;
using Eltador.SiteContext;

namespace Eltador.Gui.SiteContext
{
    /// <summary>
    /// Displays a map with a movable locator pin and a draggable selection box for an area.
    /// </summary>
    public partial class SiteContextMap
    {
        private IProcessProvider _processProvider;

        /// <summary>
        /// The cast throws if DataContext holds any other type.
        /// </summary>
        public SiteContextImportDialogViewModel ViewModel => (SiteContextImportDialogViewModel) DataContext;

        #region Setup

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            _processProvider.Start(e.Uri.ToString());
            e.Handled = true;
        }

        [Unity.InjectionMethod]
        public void SetupDependencies(IProcessProvider processProvider) => _processProvider = processProvider;

        public SiteContextMap()
        {
            InitializeComponent();
            DependencyInjector.InjectDependencies(this);
            DataContextChanged += SiteContextMap_DataContextChanged;
        }

        private void SiteContextMap_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var eventHandler = new EventHandler<EventArgs>(OnLocationResultsApplied);
                // The weak subscription means the view model does not keep this control alive.
                WeakEventManager<SiteContextImportDialogViewModel, EventArgs>.AddHandler((SiteContextImportDialogViewModel) e.NewValue, nameof(SiteContextImportDialogViewModel.LocationResultApplied), eventHandler);

                // Called once at once, so the map centres on a location that was already applied
                // before the DataContext was set.
                OnLocationResultsApplied(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Command Handling

        private void OnLocationResultsApplied(object sender, EventArgs e)
        {
            Map.CentrePoint = ViewModel.Parameters.CurrentGeoLocation;
        }

        private void CanDecreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Map.ZoomLevel > 12;
            e.Handled = true;
        }

        private void GoToLocation_OnClick(object sender, RoutedEventArgs e)
        {
            Map.CentrePoint = ViewModel.Parameters.CurrentGeoLocation;
            e.Handled = true;
        }

        private void FitToLocation_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting these parameters raises their change events, so the view model checks the
            // bounds and area status again.
            ViewModel.Parameters.AreaCenter = ViewModel.Parameters.CurrentGeoLocation;
            ViewModel.Parameters.AreaSize = SiteContextImportParameters.DefaultAreaSize;
            ViewModel.Parameters.AreaRotation = 0d;
            ViewModel.Parameters.CadModelRotation = 0d;
            e.Handled = true;
        }

        #endregion
    }
}
