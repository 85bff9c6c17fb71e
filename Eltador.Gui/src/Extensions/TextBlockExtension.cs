/*
 * Attached boolean that turns a TextBlock's plain Text into hyperlink-aware inlines through
 * HyperLinkTextFormatter.ConvertTextToInlines. Once set to true, it rebuilds the inlines whenever
 * the block loads, becomes visible or gets a new data context. It also rebuilds them at once if
 * the block is already loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.Extensions {
    public static class TextBlockExtension {
        public static readonly DependencyProperty AdornHyperlinksProperty = DependencyProperty.RegisterAttached(
            "AdornHyperlinks",
            typeof(bool),
            typeof(TextBlockExtension),
            new FrameworkPropertyMetadata(false, AdornHyperLinks_OnPropertyChanged));

        public static bool GetAdornHyperlinks(DependencyObject d) {
            return (bool)d.GetValue(AdornHyperlinksProperty);
        }

        public static void SetAdornHyperlinks(DependencyObject d, bool value) {
            d.SetValue(AdornHyperlinksProperty, value);
        }

        private static void AdornHyperLinks_OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var textBlock = (TextBlock) d;

            // Only the change to true is acted on here. The callback runs only when the value
            // actually changes, so setting true again does not add handlers a second time.
            if ((bool)e.NewValue) {
                // The handlers are static, so one set of handlers serves every TextBlock, and each
                // handler gets its block from the sender.
                textBlock.Loaded += TextBlock_OnLoaded;
                textBlock.DataContextChanged += TextBlock_OnDataContextChanged;
                textBlock.IsVisibleChanged += TextBlock_OnIsVisibleChanged;

                // A block that is already loaded will not raise Loaded again, so it is formatted
                // now instead of waiting for that event.
                if (textBlock.IsLoaded) {
                    AdornHyperLinks(textBlock);
                }
            }
        }

        private static void TextBlock_OnLoaded(object sender, RoutedEventArgs e) {
            AdornHyperLinks((TextBlock) sender);
        }

        private static void TextBlock_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var textBlock = (TextBlock) sender;
            
            // The local Text value is cleared first, so the text converted next is whatever Text
            // resolves to without a local value.
            textBlock.ClearValue(TextBlock.TextProperty);

            AdornHyperLinks(textBlock);
        }

        private static void TextBlock_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var textBlock = (TextBlock) sender;

            // Only becoming visible triggers a rebuild; hiding leaves the inlines as they are.
            if (textBlock.IsVisible) {
                AdornHyperLinks(textBlock);
            }
        }

        private static void AdornHyperLinks(TextBlock textBlock) {
            // Text is read before Inlines.Clear, so the conversion uses the text as it stood
            // before the inlines were emptied; every existing inline is then replaced.
            var inlines = HyperLinkTextFormatter.ConvertTextToInlines(textBlock.Text);
            textBlock.Inlines.Clear();
            textBlock.Inlines.AddRange(inlines);
        }
    }
}
