/*
 * Highlights case-insensitive occurrences of an inherited search string by drawing over the text
 * block in an adorner. Changes to Text or HighlightText, loading and becoming visible all funnel
 * into InvalidateHighlight. That queues at most one UpdateHighlight on the dispatcher.
 * UpdateHighlight walks the text runs, measures each match line by line into TextMatch rectangles,
 * and hands them to a single TextHighlight adorner, created on demand. Setting the adorner's
 * Matches triggers OnRender, which paints the background brush and redraws the matched characters
 * in the foreground brush. Unloading or hiding cancels a queued update and removes the adorner,
 * while brush changes only repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A <see cref="TextBlock"/> that highlights the occurrences of a given input text.
    /// </summary>
    public class HighlightTextBlock : TextBlock
    {
        /// <summary>
        /// Identifies for input text.
        /// </summary>
        public static readonly DependencyProperty HighlightTextProperty =
            DependencyProperty.RegisterAttached("HighlightText",
                typeof(string), typeof(HighlightTextBlock),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnHighlightTextChanged));
        
        /// <summary>
        /// Identifies for highlight foreground brush.
        /// </summary>
        public static readonly DependencyProperty HighlightForegroundProperty = DependencyProperty.Register(nameof(HighlightForeground), typeof(Brush), typeof(HighlightTextBlock),
            new PropertyMetadata(Brushes.White, OnHighlightBrushChanged));

        /// <summary>
        /// Identifies for highlight background brush.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty = DependencyProperty.Register(nameof(HighlightBackground), typeof(Brush), typeof(HighlightTextBlock),
            new PropertyMetadata(Brushes.Black, OnHighlightBrushChanged));

        /// <summary>
        /// Gets the value for the attached property.
        /// </summary>
        /// <param name="obj">Object for attached property.</param>
        /// <returns>Value of the attached property.</returns>
        public static string GetHighlightText(DependencyObject obj)
        {
            return (string)obj.GetValue(HighlightTextProperty);
        }

        /// <summary>
        /// Sets the value for the attached property.
        /// </summary>
        /// <param name="obj">Object for attached property.</param>
        /// <param name="value">Value of the attached property.</param>
        public static void SetHighlightText(DependencyObject obj, string value)
        {
            obj.SetValue(HighlightTextProperty, value);
        }

        /// <summary>
        /// Because the property inherits, this fires for every descendant that receives the value;
        /// only HighlightTextBlock instances react, others cast to null.
        /// </summary>
        private static void OnHighlightTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as HighlightTextBlock;
            textBlock?.InvalidateHighlight();
        }

        /// <summary>
        /// Gets or sets the highlight foreground brush.
        /// </summary>
        public Brush HighlightForeground
        {
            get { return (Brush)GetValue(HighlightForegroundProperty); }
            set { SetValue(HighlightForegroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the highlight background brush.
        /// </summary>
        public Brush HighlightBackground
        {
            get { return (Brush)GetValue(HighlightBackgroundProperty); }
            set { SetValue(HighlightBackgroundProperty, value); }
        }

        /// <summary>
        /// Brush changes do not recompute matches; they only repaint an existing adorner, and
        /// OnRender reads the current brushes.
        /// </summary>
        private static void OnHighlightBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Update highlight.
            var highlightTextBlock = (HighlightTextBlock)d;

            var adornerLayer = AdornerLayer.GetAdornerLayer(highlightTextBlock);
            if (adornerLayer == null) { return; }

            var adorners = adornerLayer.GetAdorners(highlightTextBlock);
            if (adorners == null) { return; }

            // Relies on at most one TextHighlight per block, which UpdateHighlight keeps by adding
            // one only when none is found.
            var highlight = adorners.OfType<TextHighlight>().SingleOrDefault();
            highlight?.InvalidateVisual();
        }

        /// <summary>
        /// Describes a highlighted text match.
        /// </summary>
        private struct TextMatch
        {
            /// <summary>
            /// Area of one match segment within a single line, in the block's coordinates and
            /// clipped to its render size.
            /// </summary>
            public Rect Rect;

            /// <summary>
            /// Characters of that segment, drawn again in the highlight foreground over the
            /// background.
            /// </summary>
            public string Text;
        }

        /// <summary>
        /// Adorns a <see cref="TextBlock"/> with highlighted text.
        /// </summary>
        private class TextHighlight : Adorner
        {
            /// <summary>
            /// Identifies the <see cref="Matches"/> dependency property.
            /// </summary>
            public static readonly DependencyProperty MatchesProperty = DependencyProperty.Register(
                nameof(Matches), typeof(IEnumerable<TextMatch>), typeof(TextHighlight),
                new FrameworkPropertyMetadata(new TextMatch[0], FrameworkPropertyMetadataOptions.AffectsRender));

            /// <summary>
            /// Returns the owner <see cref="HighlightTextBlock"/>.
            /// </summary>
            public new HighlightTextBlock AdornedElement { get; }

            /// <summary>
            /// Gets or sets a collection of <see cref="TextMatch"/> instances that shall be highlighted.
            /// </summary>
            public IEnumerable<TextMatch> Matches
            {
                get { return (IEnumerable<TextMatch>)GetValue(MatchesProperty); }
                // Assigning a new collection triggers a repaint, because the property is
                // registered with AffectsRender.
                set { SetValue(MatchesProperty, value); }
            }

            public TextHighlight(HighlightTextBlock adornedElement)
                : base(adornedElement)
            {
                // Mouse input passes through to the text block, so selection and clicks underneath
                // keep working.
                IsHitTestVisible = false;
                // Hides the base property with a typed reference so OnRender can read the brushes
                // and font settings directly.
                AdornedElement = adornedElement;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (!Matches.Any())
                {
                    return;
                }

                var culture = AdornedElement.Language.GetEquivalentCulture();
                // Built from the block's own font so the redrawn text lines up with the glyphs
                // underneath.
                var typeface = new Typeface(AdornedElement.FontFamily, AdornedElement.FontStyle, AdornedElement.FontWeight, AdornedElement.FontStretch);

                foreach (var match in Matches)
                {
                    // A null pen means the rectangle is filled without an outline.
                    drawingContext.DrawRectangle(AdornedElement.HighlightBackground, null, match.Rect);

                    var formattedText = new FormattedText(match.Text, culture, AdornedElement.FlowDirection, typeface, AdornedElement.FontSize, AdornedElement.HighlightForeground);
                    drawingContext.DrawText(formattedText, match.Rect.TopLeft);
                }
            }
        }

        /// <summary>
        /// Non-null while an update is queued; further invalidations are ignored until it runs, so
        /// many changes cause one recomputation.
        /// </summary>
        private DispatcherOperation _updateOperation;

        public HighlightTextBlock()
        {
            Loaded += (_, _) => InvalidateHighlight();
            Unloaded += (_, _) => ClearHighlight();
            IsVisibleChanged += (_, _) =>
            {
                if (IsVisible)
                {
                    InvalidateHighlight();
                }
                else
                {
                    ClearHighlight();
                }
            };
        }

        static HighlightTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightTextBlock), new FrameworkPropertyMetadata(typeof(HighlightTextBlock)));
            TextProperty.OverrideMetadata(typeof(HighlightTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnTextChanged));
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var highlightTextBlock = (HighlightTextBlock)d;
            highlightTextBlock.InvalidateHighlight();
        }

        private void InvalidateHighlight()
        {
            if (_updateOperation == null)
            {
                // Loaded priority runs after layout work, so character positions are normally
                // measurable when UpdateHighlight runs.
                _updateOperation = Dispatcher.InvokeAsync(UpdateHighlight, DispatcherPriority.Loaded);
            }
        }

        private void UpdateHighlight()
        {
            // Cleared first so any invalidation raised from here on queues a fresh update.
            _updateOperation = null;

            var adornerLayer = AdornerLayer.GetAdornerLayer(this);
            var highlightText = GetHighlightText(this);
            var highlight = adornerLayer?.GetAdorners(this)?.OfType<TextHighlight>().SingleOrDefault();

            // Without an adorner layer, with an empty search string or before arrange has
            // finished, existing matches are emptied but the adorner stays.
            if (adornerLayer == null || string.IsNullOrEmpty(highlightText) || !IsArrangeValid)
            {
                if (highlight != null)
                {
                    highlight.Matches = new TextMatch[0];
                }
                return;
            }

            var matches = new List<TextMatch>();
            var start = ContentStart;

            do
            {
                // Returns the text up to the next element boundary, or an empty string where there
                // is no text, which yields no matches.
                var text = start.GetTextInRun(LogicalDirection.Forward);
                var startBase = start;

                // HighlightText is matched as plain text, case-insensitively. Characters such as
                // "." or "(" are escaped, so they match themselves.
                foreach (Match match in Regex.Matches(text, Regex.Escape(highlightText), RegexOptions.IgnoreCase))
                {
                    // Moves to the first character of this match within the current run.
                    start = startBase.GetPositionAtOffset(match.Index, LogicalDirection.Forward);

                    var rect = Rect.Empty;
                    var rectText = new StringBuilder();

                    void ConsumeTextMatch()
                    {
                        // Clips the segment to the block's bounds; a segment with zero width or
                        // zero height is then skipped.
                        rect.Intersect(new Rect(RenderSize));
                        if (rect.Width * rect.Height > 0)
                        {
                            matches.Add(new TextMatch { Rect = rect, Text = rectText.ToString() });
                        }
                        rect = Rect.Empty;
                        rectText.Clear();
                    }

                    // Runs match.Length + 1 times: i = 0 takes the leading edge of the first
                    // character, each later i takes the trailing edge of character i - 1. For "ab"
                    // the edges are left of a, right of a, right of b, and their union spans both
                    // letters.
                    for (int i = 0; i <= match.Length; i++)
                    {
                        var charRect = start.GetCharacterRect(i == 0 ? LogicalDirection.Forward : LogicalDirection.Backward);

                        // If the text spans more than one line, add the initial match within the line and start over.
                        if (i > 0 && !Equals(charRect.Top, rect.Top))
                        {
                            ConsumeTextMatch();
                        }

                        if (i > 0)
                        {
                            rectText.Append(match.Value[i - 1]);
                        }

                        rect.Union(charRect);
                        // Advances one symbol so the next edge belongs to the next character.
                        start = start.GetPositionAtOffset(1);
                    }

                    ConsumeTextMatch();
                }

                // Continues after the last processed position; the loop ends at ContentEnd or when
                // no further position exists.
                start = start.GetNextContextPosition(LogicalDirection.Forward);
            } while (start != null && start != ContentEnd);

            // The adorner is created on the first pass that gets this far, even if no match was
            // found.
            if (highlight == null)
            {
                highlight = new TextHighlight(this);
                adornerLayer.Add(highlight);
            }

            // Replacing Matches repaints the adorner through AffectsRender.
            highlight.Matches = matches;
        }

        private void ClearHighlight()
        {
            // Abort returns true only for an operation still waiting; once it has started,
            // UpdateHighlight has already cleared the field itself.
            if (_updateOperation?.Abort() ?? false)
            {
                _updateOperation = null;
            }

            var adornerLayer = AdornerLayer.GetAdornerLayer(this);
            var highlight = adornerLayer?.GetAdorners(this)?.OfType<TextHighlight>().SingleOrDefault();
            if (highlight != null)
            {
                // A later load or visibility change creates a new adorner through UpdateHighlight.
                adornerLayer.Remove(highlight);
            }
        }
    }
}
