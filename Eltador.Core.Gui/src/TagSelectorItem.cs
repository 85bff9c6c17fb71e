/*
 * The container TagSelector creates for each selected tag: a ContentControl whose default style is
 * keyed to its own type. It carries a highlight brush, black by default, and a string Value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Eltador.Core.Gui;

public class TagSelectorItem : ContentControl
{
    #region Dependency Properties

    public static readonly DependencyProperty HighlightBrushProperty = DependencyProperty.Register(
        nameof(HighlightBrush), typeof(Brush), typeof( TagSelectorItem), new PropertyMetadata(Brushes.Black));

    public Brush HighlightBrush
    {
        get => (Brush)GetValue(HighlightBrushProperty);
        set => SetValue(HighlightBrushProperty, value);
    }

    /// <summary>
    /// TagSelector binds this to the tag's ValuePath property, or to the item itself when no path
    /// is set, so it holds the tag's text.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(string), typeof( TagSelectorItem), new PropertyMetadata(null));

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    #endregion

    #region Constructors

    static TagSelectorItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof( TagSelectorItem), new FrameworkPropertyMetadata(typeof( TagSelectorItem)));
    }

    #endregion
}
