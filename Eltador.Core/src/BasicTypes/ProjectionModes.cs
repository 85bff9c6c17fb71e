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
		ORTHOGRAPHIC = 2,
		/// <summary>
		/// The video editor's camera: field of view and depth of field follow the video, not the settings.
		/// </summary>
		VIDEO = 3
	}
}
