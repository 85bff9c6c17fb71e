/*
 * Forwards the edit control's begin and end value-change events to the bound data context, calling
 * Start when a change begins and Stop when it ends.
 */
using System.Windows;
using System.Windows.Controls;

namespace LightEditing
{
    /// <summary>
    /// Interaction logic for PropertiesWindow.xaml
    /// </summary>
    public partial class LightEditView : UserControl
    {
        public LightEditView()
        {
            this.InitializeComponent();
        }


        private void LightEditControl_OnBeginChangeValue(object sender, RoutedEventArgs e)
        {
            // A null DataContext, or one not implementing IRunnable, makes this handler do
            // nothing.
            var viewModel = this.DataContext as IRunnable;
            if (viewModel != null)
            {
                viewModel.Start();
            }
        }

        private void LightEditControl_OnEndChangeValue(object sender, RoutedEventArgs e)
        {
            // Stop goes to whatever DataContext is set at the time the change ends.
            var viewModel = this.DataContext as IRunnable;
            if (viewModel != null)
            {
                viewModel.Stop();
            }
        }
    }
}
