/*
 * Names the four roles a button can take, Cancel among them.
 */
namespace Eltador.Core.Gui {
	public enum ButtonRole {
		Primary,
		Secondary,
		Tertiary,
		Cancel
	}
}
