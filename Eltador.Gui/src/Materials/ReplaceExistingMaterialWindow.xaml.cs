/*
 * Modal dialog offering three choices for a material that already exists: replace it, keep both,
 * or cancel.
 */
using System.Windows;

namespace Eltador.Gui.Materials
{
    public partial class ReplaceExistingMaterialWindow : DialogWindow
    {
        /// <summary>
        /// Only meaningful when DialogResult is true; Cancel leaves it at its previous value.
        /// </summary>
        public bool KeepExistingMaterial { get; private set; }

        public ReplaceExistingMaterialWindow()
        {
            InitializeComponent();
        }

        private void Replace_Click(object sender, RoutedEventArgs e)
        {
            KeepExistingMaterial = false;
            DialogResult = true;
        }

        private void KeepBoth_Click(object sender, RoutedEventArgs e)
        {
            KeepExistingMaterial = true;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
