/*
 * Uses a regular expression to split text into plain runs and hyperlinks, keeping the text's
 * order. The document form wraps these inlines in one paragraph. Each hyperlink opens its address
 * in the default browser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Documents;

namespace Eltador.Gui.Extensions
{
    /// <summary>
    /// Turns plain text into text runs in which every web address is a clickable link that opens
    /// in the browser.
    /// </summary>
    public static class HyperLinkTextFormatter
    {
        private static readonly Regex UrlPattern = new Regex(@"(https?://|www\.)[^\s<>""]+[^\s<>"".,;:!?)\]]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static FlowDocument ConvertTextToFormattedDocument(string text)
        {
            var paragraph = new Paragraph();
            paragraph.Inlines.AddRange(ConvertTextToInlines(text));
            return new FlowDocument(paragraph);
        }

        public static IEnumerable<Inline> ConvertTextToInlines(string text)
        {
            var inlines = new List<Inline>();
            // Null or empty text gives an empty list, which leaves an empty paragraph.
            if (string.IsNullOrEmpty(text))
            {
                return inlines;
            }

            var position = 0;
            foreach (Match match in UrlPattern.Matches(text))
            {
                // The text between links becomes plain runs, and no empty run is added.
                if (match.Index > position)
                {
                    inlines.Add(new Run(text.Substring(position, match.Index - position)));
                }

                var address = match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "https://" + match.Value : match.Value;
                var hyperlink = new Hyperlink(new Run(match.Value)) { NavigateUri = new Uri(address) };
                hyperlink.RequestNavigate += (sender, e) =>
                {
                    // UseShellExecute set to true makes the shell open the address with the
                    // default program.
                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                    e.Handled = true;
                };
                inlines.Add(hyperlink);
                position = match.Index + match.Length;
            }

            if (position < text.Length)
            {
                inlines.Add(new Run(text.Substring(position)));
            }

            return inlines;
        }
    }
}
