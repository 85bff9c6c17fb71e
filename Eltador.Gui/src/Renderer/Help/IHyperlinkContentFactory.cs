namespace Eltador.Gui.Renderer.Help
{
    /// <summary>
    /// Builds dialog text that carries a link.
    /// </summary>
    public interface IHyperlinkContentFactory
    {
        /// <summary>
        /// The text with a link labelled <paramref name="linkText"/> to <paramref name="link"/>: in the text's
        /// "{0}" placeholder when it has one, else after it.
        /// </summary>
        string Generate(string text, string linkText, string link);
    }
}
