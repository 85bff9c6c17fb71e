using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// A borderless panel over the renderer window that shows the loading text while the renderer
    /// starts.
    /// </summary>
    public class LoadingWindow : InteropWindow
    {
        public LoadingWindow(LoadingWindowViewModel viewModel)
        {
            DataContext = viewModel;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            var text = new TextBlock { Margin = new Thickness(24) };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(LoadingWindowViewModel.Text)));
            Content = text;
        }
    }
}
