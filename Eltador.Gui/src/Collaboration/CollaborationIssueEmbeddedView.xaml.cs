/*
 * Once loaded, the embedded issue view passes its TitleText element to SetFocusElement.
 */
using System.Windows;

namespace Eltador.Gui.Collaboration
{
    /// <summary>
    /// Interaction logic for CollaborationIssueEmbeddedView.xaml
    /// </summary>
    public partial class CollaborationIssueEmbeddedView
    {
        public CollaborationIssueEmbeddedView()
        {
            InitializeComponent();
            Loaded += (a, b) => SetFocusElement(TitleText);
        }
    }
}
