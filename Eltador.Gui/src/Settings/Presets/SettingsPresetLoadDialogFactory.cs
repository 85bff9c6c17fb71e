/*
 * Opens the preset load dialog through the base factory, configuring it before it is shown: owned
 * by the given window record, offset by 20,20 from that owner, and registered with the window
 * service as a topmost window.
 */
using Eltador.Gui.WindowManagement;
using Eltador.Utilities;

namespace Eltador.Gui.Settings.Presets
{
	public class SettingsPresetLoadDialogFactory : WindowFactoryBase<SettingsPresetLoadDialog>
	{
		private readonly IWindowService _windowService;

		public SettingsPresetLoadDialogFactory(IWindowService windowService)
		{
			_windowService = windowService;
		}

		public void Show(IWindowRecord ownerWindowRecord)
		{
			var window = CreateAndShowDialog(dialog =>
			{
				dialog.SetOwnerByWindowRecord(ownerWindowRecord);
				dialog.AlignToOwner(20, 20);
                _windowService.AddTopmostWindow(dialog);
			});
		}
	}
}
