using System.Windows.Controls;

namespace Eltador.Gui.Collaboration
{
	/// <summary>
	/// The collaboration panel of the renderer window. No part holds its view; the issue views name
	/// it as the owner of their archive and restore commands.
	/// </summary>
	public class CollaborationPanel : UserControl
	{
	}
}
