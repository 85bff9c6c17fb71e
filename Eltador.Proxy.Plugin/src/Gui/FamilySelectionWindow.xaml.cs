using System.Windows;
using Eltador.Cad.Assets;
using Eltador.Gui;

namespace Eltador.Proxy.Plugin.Gui
{
    /// <summary>
    /// Lists the families an asset can be linked to; closing with the link button confirms the
    /// selected one.
    /// </summary>
    public partial class FamilySelectionWindow : InteropWindow
    {
        public FamilySelectionWindow()
        {
            InitializeComponent();
        }

        public FamilyWithLinkedAsset[] Families
        {
            set => FamiliesList.ItemsSource = value;
        }

        public Family SelectedFamily => (FamiliesList.SelectedItem as FamilyWithLinkedAsset)?.Family;

        private void LinkButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedFamily != null)
            {
                DialogResult = true;
            }
        }
    }
}
