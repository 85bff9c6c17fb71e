/*
 * Code-behind for a WPF control that brackets value edits in its sound source editor with
 * BeginChange and EndChange on a SoundEditViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using Eltador.Gui.Settings;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    /// <summary>
    /// Interaction logic for SoundEditControl
    /// </summary>
    public partial class SoundEditControl : UserControl
    {
        public SoundEditControl()
        {
            InitializeComponent();
        }

        private void SoundSourceEditControl_OnBeginChangeValue(object sender, RoutedEventArgs e)
        {
            // If the DataContext is anything other than a SoundEditViewModel, including null, the
            // event is ignored.
            if (this.DataContext is SoundEditViewModel viewModel)
            {
                viewModel.BeginChange();
            }
        }

        private void SoundSourceEditControl_OnEndChangeValue(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SoundEditViewModel viewModel)
            {
                viewModel.EndChange();
            }
        }
    }
}
