namespace Eltador.Core.Gui.Renderer
{
    /// <summary>
    /// Marks this assembly as the theme assembly of <see cref="Eltador.Core.Gui.EltadorTheme.Renderer"/>:
    /// the owner type of the component resource keys of the styles in its Themes/Generic.xaml.
    /// </summary>
    public sealed class Identifier
    {
        private Identifier()
        {
        }
    }
}
