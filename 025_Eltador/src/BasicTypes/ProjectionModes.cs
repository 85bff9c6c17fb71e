namespace Eltador.BasicTypes
{
	/// <summary>
	/// Describes the camera projection modes.
	/// </summary>
	public enum ProjectionModes
	{
		/// <summary>
		/// Explicit values keep persisted projection modes stable if members are reordered.
		/// </summary>
		PERSPECTIVE = 0,
		TWO_POINT = 1,
		ORTHOGRAPHIC = 2
	}
}
