/*
 * Names the debug, primary and secondary font slots.
 */
namespace Eltador.Core.Gui {
	public enum FontKeys {
		Debug,
		Primary,
		Secondary
	}
}
