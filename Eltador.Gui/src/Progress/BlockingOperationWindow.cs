/*
 * A ProgressWindow subtype that overrides its default style key so WPF resolves a theme style for
 * this exact type.
 */
using System.Windows;

namespace Eltador.Gui.Progress;

public class BlockingOperationWindow : ProgressWindow
{
    static BlockingOperationWindow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BlockingOperationWindow),
                                                  new FrameworkPropertyMetadata(typeof(BlockingOperationWindow)));
    }
}
