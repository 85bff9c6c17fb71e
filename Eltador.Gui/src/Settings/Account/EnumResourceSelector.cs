/*
 * Chooses a data template by using the item itself as a resource key, looked up from the
 * container; returns null when nothing matches.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.Settings.Account;

public class EnumResourceSelector : DataTemplateSelector
{
    public static EnumResourceSelector Instance { get; } = new EnumResourceSelector();

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        return ((FrameworkElement)container).TryFindResource(item) as DataTemplate;
    }
}
