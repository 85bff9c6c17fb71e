/*
 * WPF window whose constructor only loads its XAML-defined content; SceneWindowLauncher sets its
 * DataContext and owner.
 */
namespace LightEditing
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class SceneWindow : Window
    {
        public SceneWindow()
        {
            // Without this call the window shows none of its XAML-defined content.
            this.InitializeComponent();
        }
    }
}
