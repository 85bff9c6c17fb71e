using System;
using Eltador.ClickTracking;
using Eltador.Gui.Hotkeys;
using Eltador.Hotkeys;

namespace Eltador.Gui.ClickTracking
{
	/// <summary>
	/// Reports each press of the tracked hotkey as a <see cref="HotkeyUserAction"/>.
	/// </summary>
	public static class HotkeyReporter
	{
		private static IHotKey _hotKey;

		public static event EventHandler<UserAction> HotkeyHandled;

		/// <summary>
		/// Tracks the given hotkey instead of the one tracked before.
		/// </summary>
		public static void SetupDependencies(IHotKey hotKey)
		{
			if (_hotKey != null)
			{
				_hotKey.KeyPressed -= HotKey_KeyPressed;
			}
			_hotKey = hotKey;
			_hotKey.KeyPressed += HotKey_KeyPressed;
		}

		private static void HotKey_KeyPressed(object sender, EventArgs e)
		{
			HotkeyHandled?.Invoke(sender, new HotkeyUserAction(HotKeyViewModel.Format(((IHotKey)sender).KeyStroke)));
		}
	}
}
