using System.Windows;

namespace Eltador.Gui.Settings.Presets
{
  /// <summary>
  /// Interaction logic for SettingsPresetManagementDialog.xaml
  /// </summary>
  public partial class SettingsPresetManagementDialog : InteropWindow
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsPresetManagementDialog"/> class.
    /// </summary>
    public SettingsPresetManagementDialog()
    {
      // Loads the XAML layout; named elements are null until this runs, so code touching them must
      // follow.
      this.InitializeComponent();
    }
  }
}
