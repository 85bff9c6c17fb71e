/*
 * A control with no members beyond a default style key set to its own type, so a theme style
 * supplies its whole look.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui;

public class TestSharedTemplateThemedColorControl : Control
{
    static TestSharedTemplateThemedColorControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TestSharedTemplateThemedColorControl), new FrameworkPropertyMetadata(typeof(TestSharedTemplateThemedColorControl)));
    }
}
