using System.Runtime.Serialization;
using Eltador.ClickTracking;

namespace Eltador.Gui.ClickTracking
{
	/// <summary>
	/// A system-wide hotkey was pressed; <see cref="Hotkey"/> is its key stroke, e.g. "Shift + F11".
	/// </summary>
	[DataContract]
	public class HotkeyUserAction : UserAction
	{
		[DataMember]
		public string Hotkey { get; private set; }

		public HotkeyUserAction(string hotkey)
		{
			Hotkey = hotkey;
		}

		public override UserActionType ActionType => UserActionType.Hotkey;
	}
}
