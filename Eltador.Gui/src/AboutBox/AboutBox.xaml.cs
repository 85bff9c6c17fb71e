/*
 * An about window whose links open through the injected process provider and whose buttons call
 * into the view model held in DataContext.
 */
using System.Windows;
using System.Windows.Navigation;
using Eltador.Execution;
using Unity;

namespace Eltador.Gui.AboutBox
{
    /// <summary>
    /// The about window over an <see cref="AboutViewModel"/> (its DataContext, set by the container).
    /// </summary>
    public partial class AboutBox : InteropWindow
    {
        public AboutBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The container fills this after construction, so it is null inside the constructor.
        /// </summary>
        [Dependency]
        public IProcessProvider ProcessProvider { get; set; }

        /// <summary>
        /// This casts on every use, so a DataContext of another type throws at the first click.
        /// </summary>
        private AboutViewModel ViewModel => (AboutViewModel)DataContext;

        private void Link_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessProvider.Start(e.Uri.ToString());
            // Marking the event handled keeps the hyperlink from doing its own navigation as well.
            e.Handled = true;
        }

        private void CheckForNewVersion_OnClick(object sender, RoutedEventArgs e) => ViewModel.HyperlinkCheckForNewVersion();

        private void LicenseAcknowledgement_OnClick(object sender, RoutedEventArgs e) => ViewModel.ShowLicenseAcknowledgementDialog();
    }
}
