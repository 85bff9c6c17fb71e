using System.Windows;

namespace Eltador.Core.Gui;

/// <summary>
/// A Freezable whose DP “Data” can be set so a child can bind to arbitrary
/// DataContext / Resources without breaking the native hierarchy.
/// </summary>
public class BindingProxy : Freezable
{
    /// <summary>
    /// Freezables are created through this factory when cloned or frozen, so it must return this
    /// type for the proxy to keep working inside resources.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new BindingProxy();
    }

    public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
        nameof(Data),
        typeof(object),
        typeof(BindingProxy));

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    public object Data {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }
}
