using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Eltador.Core.Gui;

/// <summary>
/// Adds support for defining whether or not to show the <see cref="System.Windows.Controls.ToolTip"/> of a 
/// <see cref="System.Windows.Controls.TextBlock"/> depending on whether or not the text is trimmed.
/// </summary>
public static class TextBlockToolTip
{
    #region Properties

    /// <summary>
    /// Attached property to get or set whether or not the <see cref="System.Windows.Controls.ToolTip"/> should be shown if the <see cref="System.Windows.Controls.TextBlock"/> text is trimmed.
    /// </summary>
    public static readonly DependencyProperty ShowWithTrimmedTextProperty =
        DependencyProperty.RegisterAttached(
            "ShowWithTrimmedText",
            typeof(bool),
            typeof(TextBlockToolTip),
            new PropertyMetadata(false, OnShowWithTrimmedTextChanged));


    /// <summary>
    /// Attached property to get or set the number of pixels that are tolerated as a trimming threshold.
    /// </summary>
    public static readonly DependencyProperty TrimmedTextDetectionThresholdProperty =
        DependencyProperty.RegisterAttached(
            "TrimmedTextDetectionThreshold",
            typeof(int),
            typeof(TextBlockToolTip),
            new PropertyMetadata(1));

    /// <summary>
    /// Gets the value that indicates whether or not the <see cref="System.Windows.Controls.ToolTip"/> should be shown if the <see cref="System.Windows.Controls.TextBlock"/> text is trimmed.
    /// </summary>
    /// <param name="obj">The <see cref="System.Windows.Controls.TextBlock"/>.</param>
    /// <returns>The value that indicates whether or not the <see cref="System.Windows.Controls.ToolTip"/> should be shown if the <see cref="System.Windows.Controls.TextBlock"/> text is trimmed.</returns>
    public static bool GetShowWithTrimmedText(TextBlock obj)
    {
        return (bool)obj.GetValue(ShowWithTrimmedTextProperty);
    }

    /// <summary>
    /// Sets the value that indicates whether or not the <see cref="System.Windows.Controls.ToolTip"/> should be shown if the <see cref="System.Windows.Controls.TextBlock"/> text is trimmed.
    /// </summary>
    /// <param name="obj">The <see cref="System.Windows.Controls.TextBlock"/>.</param>
    /// <param name="value">The value that indicates whether or not the <see cref="System.Windows.Controls.ToolTip"/> should be shown if the <see cref="System.Windows.Controls.TextBlock"/> text is trimmed.</param>
    public static void SetShowWithTrimmedText(TextBlock obj, bool value)
    {
        obj.SetValue(ShowWithTrimmedTextProperty, value);
    }

    /// <summary>
    /// Gets the number of pixels that are tolerated as a trimming threshold.
    /// </summary>
    /// <param name="obj">The <see cref="System.Windows.Controls.TextBlock"/>.</param>
    /// <returns>The number of pixels that are tolerated as a trimming threshold.</returns>
    public static int GetTrimmedTextDetectionThreshold(TextBlock obj)
    {
        return (int)obj.GetValue(TrimmedTextDetectionThresholdProperty);
    }

    /// <summary>
    /// Sets the number of pixels that are tolerated as a trimming threshold.
    /// </summary>
    /// <param name="obj">The <see cref="System.Windows.Controls.TextBlock"/>.</param>
    /// <param name="value">The number of pixels that are tolerated as a trimming threshold.</param>
    public static void SetTrimmedTextDetectionThreshold(TextBlock obj, int value)
    {
        obj.SetValue(TrimmedTextDetectionThresholdProperty, value);
    }

    #endregion

    #region Logic

    /// <summary>
    /// Enabling also sets ShowOnDisabled so disabled blocks still show the full text. Disabling
    /// only detaches the handler and leaves both that setting and any current tooltip in place.
    /// </summary>
    private static void OnShowWithTrimmedTextChanged(DependencyObject d,
                                                    DependencyPropertyChangedEventArgs e)
    {
        if(!(d is TextBlock textBlock))
            return;

        if((bool)e.NewValue)
        {
            ToolTipService.SetShowOnDisabled(textBlock, true);
            // Measuring on each mouse enter uses the current text and size rather than values from
            // an earlier layout.
            textBlock.MouseEnter += RecalculateTooltip;
        }
        else
        {
            textBlock.MouseEnter -= RecalculateTooltip;
        }
    }

    private static void RecalculateTooltip(object sender, RoutedEventArgs e)
    {
        var textBlock = (TextBlock)sender;

        TrimmingToolTip toolTip = null;

        // A tooltip of any other type belongs to the caller and is never touched. The private type
        // marks tooltips created here so they can be reused.
        if(textBlock.ToolTip != null)
        {
            if(textBlock.ToolTip is TrimmingToolTip trimmingToolTipBinding)
            {
                toolTip = trimmingToolTipBinding;
            }
            else
            {
                return;
            }
        }

        // With no trimming, or with blank text, nothing can be cut off.
        if(textBlock.TextTrimming == TextTrimming.None || string.IsNullOrWhiteSpace(textBlock.Text))
        {
            textBlock.ClearValue(FrameworkElement.ToolTipProperty);
            return;
        }

        // Tolerates rounding between measured and laid-out sizes. With a threshold of 1, a width
        // of 101.4 against 100 counts as trimmed, but 100.8 does not.
        int resolution = GetTrimmedTextDetectionThreshold(textBlock);

        var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
        var formattedText = new FormattedText(
            textBlock.Text,
            textBlock.Language.GetEquivalentCulture(),
            textBlock.FlowDirection,
            typeface,
            textBlock.FontSize,
            textBlock.Foreground);

        bool couldWrap = textBlock.TextWrapping != TextWrapping.NoWrap;
        if(couldWrap)
        {
            // When wrapping is allowed, limiting the width makes overflow show up as extra height.
            formattedText.MaxTextWidth = textBlock.ActualWidth;
        }

        // Without wrapping only the width is compared.
        if(formattedText.Width - textBlock.ActualWidth > resolution
        || (couldWrap && formattedText.Height - textBlock.ActualHeight > resolution))
        {
            if(toolTip == null)
            {
                toolTip = new TrimmingToolTip();
            }

            toolTip.Content = textBlock.Text;
            textBlock.SetCurrentValue(FrameworkElement.ToolTipProperty, toolTip);
        }
        else
        {
            textBlock.ClearValue(FrameworkElement.ToolTipProperty);
        }
    }

    #endregion

    /// <summary>
    /// Marks tooltips created by this class.
    /// </summary>
    private class TrimmingToolTip : ToolTip
    {
    }
}
