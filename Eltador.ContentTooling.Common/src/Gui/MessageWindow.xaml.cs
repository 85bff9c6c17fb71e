/*
 * Code-behind for a dialog window that only loads its XAML content.
 */
using Eltador.Gui;

namespace Eltador.ContentTooling.Common.Gui;

public partial class MessageWindow : DialogWindow
{
	public MessageWindow()
	{
		InitializeComponent();
	}
}
