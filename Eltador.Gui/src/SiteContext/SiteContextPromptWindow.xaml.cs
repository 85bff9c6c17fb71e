/*
 * Code-behind for a DialogWindow subclass whose constructor only loads its XAML markup.
 */
namespace Eltador.Gui.SiteContext
{
    public partial class SiteContextPromptWindow : DialogWindow
    {
        public SiteContextPromptWindow()
        {
            InitializeComponent();
        }
    }
}
