namespace Eltador.Gui.ViewManagement.Cad
{
	/// <summary>
	/// Opens the popup list of the host's views below the control that was clicked.
	/// </summary>
	public interface IViewListWindowFactory
	{
		void Show();
	}
}
