/*
 * Creates the custom objects window through the base factory. The callback handed to CreateAndShow
 * sets the given view model as the window's DataContext.
 */
using Eltador.Gui.WindowManagement;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public class CustomObjectsWindowFactory : WindowFactoryBase<CustomObjectsWindow>, ICustomObjectsWindowFactory
	{
		public void Open(CustomObjectsViewModel viewModel)
		{
			var create = new System.Action<CustomObjectsWindow>(window => window.DataContext = viewModel);
			CreateAndShow(create);
		}
	}
}
