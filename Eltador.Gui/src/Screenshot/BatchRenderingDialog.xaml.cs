using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Eltador.Screenshot;

namespace Eltador.Gui.Screenshot
{
    /// <summary>
    /// Lets the user pick the views to render in a batch and whether images, mono or stereo
    /// panoramas are rendered; OK needs at least one selected view.
    /// </summary>
    public partial class BatchRenderingDialog
    {
        public BatchRenderingDialog(BatchRenderingViewModel viewModel)
        {
            DataContext = ViewModel = viewModel;
            InitializeComponent();
            RenderingTypeSelector.ItemsSource = Enum.GetValues(typeof(BatchRenderingType));
            RenderingTypeSelector.SelectedItem = ViewModel.BatchRenderingType;
        }

        public BatchRenderingViewModel ViewModel { get; }

        private void RenderingTypeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RenderingTypeSelector.SelectedItem is BatchRenderingType type)
            {
                ViewModel.BatchRenderingType = type;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Views?.Any(v => v.IsSelected) == true)
            {
                DialogResult = true;
            }
        }
    }
}
