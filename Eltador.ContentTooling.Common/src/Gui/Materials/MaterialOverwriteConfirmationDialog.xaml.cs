namespace Eltador.ContentTooling.Common.Gui.Materials
{
    using Eltador.Gui;
    using System.Windows;

    /// <summary>
    /// Interaction logic for MaterialOverwriteConfirmationDialog.xaml
    /// </summary>
    public partial class MaterialOverwriteConfirmationDialog : DialogWindow
    {
        /// <summary>
        /// the null is not really needed here, but it makes the test for it more obvious
        /// and this is a dialog, it is certain to have a result and will set it.
        /// </summary>
        public bool? ReplaceMatchingMaterials { get; private set; }

        /// <summary>
        /// ReplaceMatchingMaterials stays null when the dialog is closed through Cancel or the
        /// window frame, so null means "cancelled" while true and false are the two real answers.
        /// </summary>
        public MaterialOverwriteConfirmationDialog()
        {
            ReplaceMatchingMaterials = null; // not really needed, but this makes what we are doing more explicit

            this.InitializeComponent();
        }

        private void ReplaceButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = ReplaceMatchingMaterials = true;
        }

        private void KeepExistingButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = ReplaceMatchingMaterials = false;
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Only the dialog closes here; ReplaceMatchingMaterials is left null so callers can
            // tell cancel apart from keep existing.
            DialogResult = false;
        }
    }
}
