/*
 * Code-behind for a modal dialog. Replace sets ReplaceMatchingMaterials to true and Keep existing
 * sets it to false, and both close the dialog through DialogResult. Cancel also closes it but
 * leaves the property null, so callers can tell cancel apart from keep.
 */
using System.Windows;

namespace Eltador.AssetEditing.Common.Gui.Materials
{
  /// <summary>
  /// Interaction logic for MaterialOverwriteConfirmationDialog.xaml
  /// </summary>
  public partial class MaterialOverwriteConfirmationDialog : Window
  {
    public MaterialOverwriteConfirmationDialog()
    {
      ReplaceMatchingMaterials = null;
      InitializeComponent();
    }

    public bool? ReplaceMatchingMaterials { get; private set; }

    private void ReplaceButton_OnClick(object sender, RoutedEventArgs e)
    {
      ReplaceMatchingMaterials = DialogResult = true;
    }

    private void KeepExistingButton_OnClick(object sender, RoutedEventArgs e)
    {
      ReplaceMatchingMaterials = DialogResult = false;
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }
  }
}
