/*
 * Code-behind for a window derived from InteropWindow whose constructor loads the content declared
 * in its XAML markup.
 */
using Eltador.AssetEditing.Localization;
using Eltador.Gui;
using Eltador.WindowsAPICodePack.Taskbar;

using System.Windows;

using static Eltador.AssetEditing.Localization.Strings;

namespace Eltador.AssetEditing.Common.Gui
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : InteropWindow
    {
        public MessageWindow()
        {
            // Builds the XAML-declared element tree; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
