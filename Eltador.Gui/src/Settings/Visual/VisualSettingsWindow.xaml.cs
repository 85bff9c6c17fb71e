using System;
using Eltador.BasicTypes;

namespace Eltador.Gui.Settings.Visual
{
    /// <summary>
    /// The visual settings of the current view over a <see cref="RenderingSettingsViewModel"/> (its DataContext):
    /// exposure, depth of field, projection and atmosphere; a control is disabled while its setting is locked.
    /// </summary>
    public partial class VisualSettingsWindow : InteropWindow
    {
        public VisualSettingsWindow(RenderingSettingsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            ProjectionModeList.ItemsSource = Enum.GetValues(typeof(ProjectionModes));
        }
    }
}
