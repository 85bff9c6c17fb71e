using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A <see langword="Control"/> for displaying flowable text with heterogenous elements. <para />
    /// Use like the <see langword="String.Format"/> method by adding a sequence of placeholders
    /// like '{0}', '{1}' in the <see cref="BaseText"/> and add the corresponding <see cref="Inline"/>s
    /// (f.e. a <see cref="TextBlock"/> containing a <see cref="Hyperlink"/>) in the <see cref="Items"/> 
    /// in the correct order.
    /// </summary>
    [ContentProperty(nameof(Items))]
    [TemplatePart(Name = TextContainerPartName, Type = typeof(TextBlock))]
    public class FlowingText : Control
    {
        private const string TextContainerPartName = "PART_TextContainer";

        private TextBlock _textContainer;

        /// <summary>
        /// Changing BaseText rebuilds the content straight away.
        /// </summary>
        public static readonly DependencyProperty BaseTextProperty = DependencyProperty
            .Register(
            nameof(BaseText),
            typeof(string),
            typeof(FlowingText),
            new FrameworkPropertyMetadata(OnBaseTextChanged));

        static FlowingText()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlowingText), new FrameworkPropertyMetadata(typeof(FlowingText)));
        }

        /// <summary>
        /// A base string for constructing the content of this <see cref="FlowingText"/>. <para />
        /// P.e. '... on {0} style. Keep in mind that {1} will be payed for every hour.'
        /// </summary>
        public string BaseText
        {
            get { return (string)GetValue(BaseTextProperty); }
            set { SetValue(BaseTextProperty, value); }
        }

        private static void OnBaseTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flowingText = (FlowingText)d;
            flowingText.BuildTextContent();
        }

        /// <summary>
        /// <see cref="InlineCollection"/> of the specific inline items that will be used for the content
        /// of this <see cref="FlowingText"/>. <para />
        /// P.e. a <see cref="Hyperlink"/> with some interaction which will be inserted instead of the token '{0}' etc.
        /// </summary>
        public ObservableCollection<Inline> Items { get; private set; } = new ObservableCollection<Inline>();

        public FlowingText()
        {
            // Rebuilds on load, since changes before loading return early.
            Loaded += (_, _) => BuildTextContent();
            // Dispatcher.Invoke runs the rebuild on the UI thread. When already on that thread, it
            // runs synchronously.
            Items.CollectionChanged += (_, _) => Dispatcher.Invoke(BuildTextContent);
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textContainer = GetTemplateChild(TextContainerPartName) as TextBlock;
        }

        private void BuildTextContent()
        {
            // The rebuild needs both the template part and a loaded control. The Loaded handler
            // covers text that was set earlier.
            if (_textContainer == null || !IsLoaded)
            {
                return;
            }

            _textContainer.Inlines.Clear();

            if (string.IsNullOrEmpty(BaseText))
            {
                return;
            }

            // Only digit tokens such as {0} or {12} match; {-1} or {a} stay literal text. A number
            // beyond int range makes int.Parse throw OverflowException.
            var matches = Regex.Matches(BaseText, "{[0-9]+}", RegexOptions.Multiline);
            if (matches.Count == 0)
            {
                // Add the text without any tokens for formatting to the control
                _textContainer.Text = BaseText;
                return;
            }

            int startIndex = 0;

            foreach (Match match in matches)
            {
                int index = match.Index;
                if (index > startIndex)
                {
                    AddBaseTextInline(startIndex, index - startIndex);
                }

                int inlineNumber = int.Parse(match.Value.Trim('{', '}'));

                // A token with no matching item is dropped from the output.
                if (inlineNumber > -1 && inlineNumber < Items.Count && !_textContainer.Inlines.Contains(Items[inlineNumber]))
                {
                    _textContainer.Inlines.Add(Items[inlineNumber]);
                }

                // For "a {0} b", the text "a " goes in first, then Items[0]. startIndex becomes 5,
                // and " b" is added after the loop.
                startIndex = index + match.Length;
            }

            if (startIndex < BaseText.Length)
            {
                AddBaseTextInline(startIndex);
            }
        }

        /// <summary>
        /// A length of 0 means the text runs to the end of BaseText.
        /// </summary>
        private void AddBaseTextInline(int startIndex, int length = 0)
        {
            if (startIndex == 0 && length == 0)
            {
                return;
            }

            string startString = length > 0
                ? BaseText.Substring(startIndex, length)
                : BaseText.Substring(startIndex);
            _textContainer.Inlines.Add(startString);
        }
    }
}
