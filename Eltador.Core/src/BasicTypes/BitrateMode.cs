namespace Eltador.BasicTypes
{
	/// <summary>
	///		Denotes a bitrate mode, describing the strength of compression
	/// </summary>
	public enum BitrateMode
	{
		/// <summary>
		///		E-mail bitrate mode.
		/// </summary>
		EMAIL,

		/// <summary>
		///		Web bitrate mode.
		/// </summary>
		WEB,

		/// <summary>
		///		Bluray bitrate mode.
		/// </summary>
		BLURAY,

		/// <summary>
		///		Maximum bitrate mode.
		/// </summary>
		MAXIMUM,

		/// <summary>
		///		Lossless bitrate mode.
		/// </summary>
		LOSSLESS
	}
}
