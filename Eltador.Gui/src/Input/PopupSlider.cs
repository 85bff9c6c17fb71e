using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.Input
{
    /// <summary>
    /// A slider whose value can also be typed: <see cref="IsPopupOpen"/> opens the input popup beside it.
    /// </summary>
    public class PopupSlider : Slider
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupSlider), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }
    }
}
