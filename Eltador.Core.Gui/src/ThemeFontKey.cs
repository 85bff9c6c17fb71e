/*
 * A resource key made from typeof(Identifier) and a FontKeys value. Font reads and writes that
 * value through ResourceId, so XAML can set it.
 */
using System.Windows;
using System.Windows.Markup;

namespace Eltador.Core.Gui;

[MarkupExtensionReturnType(typeof(ThemeFontKey))]
public class ThemeFontKey : ComponentResourceKey
{
    [ConstructorArgument("font")]
    public FontKeys Font
    {
        get => (FontKeys)ResourceId;
        set => ResourceId = value;
    }

    public ThemeFontKey(FontKeys font)
    : base(typeof(Identifier), font)
    { }
}
