/*
 * Lists the themes, with None pinned to zero so it is the default value.
 */
namespace Eltador.Core.Gui {
	public enum EltadorTheme {
		None = 0,
		Default,
		Renderer
	}
}
