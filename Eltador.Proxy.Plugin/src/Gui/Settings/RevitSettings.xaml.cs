/*
 * Code-behind for a WPF user control whose constructor only builds the layout declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Proxy.Plugin.Gui.Settings
{
    /// <summary>
    /// Interaction logic for RevitSettings.xaml
    /// </summary>
    public partial class RevitSettings : UserControl
    {
        public RevitSettings()
        {
            // Without this call the elements declared in the XAML are never created and the
            // control stays empty.
            InitializeComponent();
        }
    }
}
