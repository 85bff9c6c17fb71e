/*
 * Names the four compass points where a circular slider can start.
 */
namespace Eltador.Core.Gui {
	public enum CircularSliderStartOrientation {
		North,
		East,
		South,
		West
	}
}
