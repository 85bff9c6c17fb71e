/*
 * Declares an attached double property, ContentWidth, for TabControl elements. It is NaN until
 * set, and this class only stores the value and returns it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui;

public static class TabControlThemes
{
    public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.RegisterAttached(
        "ContentWidth", typeof(double), typeof( TabControlThemes), new PropertyMetadata(double.NaN));

    public static double GetContentWidth(TabControl tabControl)
    {
        return (double)tabControl.GetValue(ContentWidthProperty);
    }

    public static void SetContentWidth(TabControl tabControl, double value)
    {
        tabControl.SetValue(ContentWidthProperty, value);
    }
}
