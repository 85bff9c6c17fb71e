/*
 * Defines a menu item that is checkable by default and, when it also has a command, runs that
 * command itself instead of the base click handling.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui;

/// <summary>
/// A menu item which whose IsCheckable property defaults to true.
/// </summary>
public class CheckableMenuItem : MenuItem
{
    static CheckableMenuItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(CheckableMenuItem),
            new FrameworkPropertyMetadata(typeof(CheckableMenuItem)));

        IsCheckableProperty.OverrideMetadata(typeof(CheckableMenuItem), new FrameworkPropertyMetadata(true));
    }

    /// <inheritdoc/>
    protected override void OnClick()
    {
        // In this branch base.OnClick is skipped, and the command gets null rather than
        // CommandParameter.
        if (IsCheckable && Command != null)
        {
            if (Command.CanExecute(null)) {
                Command.Execute(null);
            }
        }
        else { base.OnClick(); }
    }
}
