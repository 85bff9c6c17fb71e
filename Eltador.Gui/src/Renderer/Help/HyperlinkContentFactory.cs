namespace Eltador.Gui.Renderer.Help
{
    /// <summary>
    /// Writes the link as the anchor markup that task dialogs show as a hyperlink.
    /// </summary>
    public class HyperlinkContentFactory : IHyperlinkContentFactory
    {
        public string Generate(string text, string linkText, string link)
        {
            string anchor = $"<a href=\"{link}\">{linkText}</a>";
            return text.Contains("{0}") ? string.Format(text, anchor) : $"{text} {anchor}";
        }
    }
}
