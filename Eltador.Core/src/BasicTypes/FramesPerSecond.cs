namespace Eltador.BasicTypes
{
	/// <summary>
	///		Denotes the amount of frames (in frames per second) to be recorded
	/// </summary>
	public enum FramesPerSecond
	{
		/// <summary>
		///		25 frames per second
		/// </summary>
		_25,

		/// <summary>
		///		30 frames per second
		/// </summary>
		_30,

		/// <summary>
		///		60 frames per second
		/// </summary>
		_60,

		/// <summary>
		///		120 frames per second
		/// </summary>
		_120
	}
}
