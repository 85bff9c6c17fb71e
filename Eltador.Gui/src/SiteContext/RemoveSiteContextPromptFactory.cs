using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;
using System.Windows;

namespace Eltador.Gui.SiteContext
{
	public class RemoveSiteContextPromptFactory : WindowFactoryBase<RemoveSiteContextPrompt>
	{
		private readonly RendererWindowHostWindowRecord _rendererWindowHost;

		public RemoveSiteContextPromptFactory(RendererWindowHostWindowRecord rendererWindowHost)
		{
			_rendererWindowHost = rendererWindowHost;
		}

		/// <summary>
		/// Shows a prompt window to confirm the removal of the site context.
		/// </summary>
		/// <returns>True for Delete, false otherwise</returns>
		public bool ShowPrompt()
		{
			// The dialog is centred over the renderer host window and owned by it.
			var prompt = CreateAndShowDialog(window =>
			{
				window.Owner = _rendererWindowHost.Window;
				window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			});

			// Read on the prompt's dispatcher, as the window may belong to another thread; a
			// dialog closed without an answer counts as false.
			return prompt.Dispatcher.Invoke(() => prompt.DialogResult == true);
		}
	}
}
