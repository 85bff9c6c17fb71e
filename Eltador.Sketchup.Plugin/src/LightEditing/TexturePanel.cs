/*
 * Code-behind for a texture panel. Both button handlers act only when the DataContext is a
 * TextureItem: one signals a slot change, and the other copies from the diffuse texture.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LightEditing {
	public partial class TexturePanel : System.Windows.Controls.UserControl {
		public TexturePanel() {
			InitializeComponent();
		}

		private void NavigateToTexture_OnClick(object sender, RoutedEventArgs e) {
			if (DataContext is TextureItem drawingViewModel) {
				drawingViewModel.NotifySlotChanged();
			}
		}

		private void UseAlbedo_OnClick(object sender, RoutedEventArgs e) {
			if (DataContext is TextureItem drawingViewModel) {
				drawingViewModel.CopyFromDiffuse();
			}
		}
	}
}
