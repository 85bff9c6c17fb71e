using System.Windows.Controls;
using System.Windows.Navigation;
using Eltador.Execution;
using Eltador.Gui.Bootstrapping;
using Unity;

namespace Eltador.Gui.Windows
{
    /// <summary>
    /// One panorama (a <see cref="PanoramaViewModel"/>) in the uploads manager: thumbnail, project, time and link.
    /// </summary>
    public partial class PanoramaTile : UserControl
    {
        private IProcessProvider _processProvider;

        public PanoramaTile()
        {
            DependencyInjector.InjectDependencies(this);
            InitializeComponent();
        }

        [InjectionMethod]
        public void SetupDependencies(IProcessProvider processProvider)
        {
            _processProvider = processProvider;
        }

        private void ViewLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            _processProvider.Start(e.Uri.ToString());
            e.Handled = true;
        }
    }
}
