namespace Eltador.BasicTypes
{
	/// <summary>
	/// Describes the point at which an element is anchored.
	/// </summary>
	public enum AnchorPoint
	{
		/// <summary>
		/// Numeric values are not in reading order: the center is 0, then the edge midpoints, then
		/// the corners, so stored values must not be renumbered.
		/// </summary>
		TOP_LEFT = 5,
		TOP_CENTER = 1,
		TOP_RIGHT = 6,
		CENTER_LEFT = 3,
		CENTER_CENTER = 0,
		CENTER_RIGHT = 4,
		BOTTOM_LEFT = 7,
		BOTTOM_CENTER = 2,
		BOTTOM_RIGHT = 8
	}
}
