/*
 * A member-less control whose default style key is its own type, so its template comes from a
 * theme style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui;

public class TestThemedTemplateControl : Control
{
    static TestThemedTemplateControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TestThemedTemplateControl), new FrameworkPropertyMetadata(typeof(TestThemedTemplateControl)));
    }
}
