namespace Eltador.Core.Gui
{
    /// <summary>
    /// Marks this assembly as the theme assembly of <see cref="EltadorTheme.Default"/>: the owner
    /// type of the theme's component resource keys (<see cref="ThemeBrushKey"/>,
    /// <see cref="ThemeFontKey"/>), which WPF resolves in this assembly's Themes/Generic.xaml.
    /// </summary>
    public sealed class Identifier
    {
        private Identifier()
        {
        }
    }
}
