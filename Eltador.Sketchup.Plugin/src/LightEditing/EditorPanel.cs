/*
 * A WPF user control whose content is built from its markup by InitializeComponent.
 */
using System.Windows.Controls;

namespace LightEditing {
    public partial class EditorPanel : UserControl {
        
        public EditorPanel() {
            this.InitializeComponent();
        }
    }
}
