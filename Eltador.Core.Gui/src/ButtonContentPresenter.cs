using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfPrimitives = System.Windows.Controls.Primitives;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Provides additional styling to content presenters within buttons or menu items
    /// </summary>
    public class ButtonContentPresenter : StringTemplateOverrideContentPresenter
    {
        private static readonly DependencyPropertyKey HasPathContentPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(HasPathContent),
                typeof(bool),
                typeof(ButtonContentPresenter),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="HasPathContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasPathContentProperty = HasPathContentPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or sets the template used for path geometry content.
        /// </summary>
        public DataTemplate? PathTemplate { get; set; }

        /// <summary>
        /// Gets a value indicating whether the content is an icon or a path geometry.
        /// </summary>
        public bool HasPathContent {
            get => (bool)GetValue(HasPathContentProperty);
            private set => SetValue(HasPathContentPropertyKey, value);
        }

        /// <inheritdoc/>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ContentProperty) {
                // Only the new content's type matters, and the flag is refreshed on every content
                // change, so swapping to plain text clears it again.
                HasPathContent = e.NewValue is Icon or PathGeometry or GeometryGroup;
            }
        }

        /// <inheritdoc/>
        protected override DataTemplate ChooseTemplate()
        {
            var defaultTemplate = base.ChooseTemplate();

            // A null template from the base means no template matched the content, and only then
            // are geometries routed to PathTemplate.
            if (defaultTemplate.Template == null)
            {
                object content = Content;

                // An Icon still counts for HasPathContent but goes through the default template,
                // not PathTemplate.
                if (content is PathGeometry or GeometryGroup)
                { return PathTemplate!; }
            }

            return defaultTemplate;
        }
    }
}
