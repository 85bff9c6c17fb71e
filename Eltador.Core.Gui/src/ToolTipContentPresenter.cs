/*
 * A content presenter that gives each TextBlock it adds a style looked up dynamically through
 * TextBlockStyleKey, unless that TextBlock already has a Style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui;

public class ToolTipContentPresenter : ContentPresenter
{
    public static ResourceKey   TextBlockStyleKey { get; } = new ComponentResourceKey(typeof(ToolTipContentPresenter), nameof(TextBlockStyleKey));

    protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
    {
        base.OnVisualChildrenChanged(visualAdded, visualRemoved);

        if(visualAdded is TextBlock textBlock && textBlock.GetValue(StyleProperty) == null)
        {
            // A resource reference rather than a fixed style, so the TextBlock picks up a new
            // style whenever the resource behind the key changes.
            textBlock.SetResourceReference(StyleProperty, TextBlockStyleKey);
        }
    }
}
