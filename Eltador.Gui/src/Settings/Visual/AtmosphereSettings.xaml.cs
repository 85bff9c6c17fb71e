/*
 * Code-behind for a settings panel whose only logic is loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Eltador.Gui.Settings.Visual
{
    /// <summary>
    /// Interaktionslogik für AtmosphereSettings.xaml
    /// </summary>
    public partial class AtmosphereSettings : UserControl
    {
        public AtmosphereSettings()
        {
            InitializeComponent();
        }
    }
}
