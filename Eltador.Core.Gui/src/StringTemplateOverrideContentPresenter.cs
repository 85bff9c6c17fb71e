using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A content presenter that shows string content through <see cref="StringTemplate"/> instead of
    /// the plain text block WPF builds for strings. A template or selector set on the presenter
    /// still wins.
    /// </summary>
    public class StringTemplateOverrideContentPresenter : ContentPresenter
    {
        /// <summary>
        /// Gets or sets the template used for string content.
        /// </summary>
        public DataTemplate? StringTemplate { get; set; }

        /// <inheritdoc/>
        protected override DataTemplate ChooseTemplate()
        {
            if (Content is string && StringTemplate != null && ContentTemplate == null && ContentTemplateSelector == null)
            { return StringTemplate; }

            return base.ChooseTemplate();
        }
    }
}
