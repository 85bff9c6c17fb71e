using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A <see cref="DataTemplateSelector"/> that allows to use both string and non-string values in a
    /// <see cref="Disclosure"/>'s header content.
    /// </summary>
    public class DisclosureHeaderTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> to use if the specified content
        /// is not a string.
        /// </summary>
        public DataTemplate Default { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> to use if the specified content
        /// is a string.
        /// </summary>
        public DataTemplate Label { get; set; }

        /// <inheritdoc/>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Null is not a string, so empty headers also get Default. Only string content uses
            // Label.
            if (item is not string)
            {
                return Default;
            }

            return Label;
        }
    }
}
