namespace Eltador.BasicTypes
{
	/// <summary>
	///		Denotes the resolution applied on screenshots
	/// </summary>
	public enum ScreenshotResolution : uint
	{
		/// <summary>
		///		Window capture, no render resolution change applied (native window resolution).
		/// </summary>
		WINDOW = 0,

		/// <summary>
		///		1024 resolution.
		/// </summary>
		_1024 = 1,

		/// <summary>
		///		720p resolution.
		/// </summary>
		HD = 2,

		/// <summary>
		///		1080p resolution.
		/// </summary>
		FULL_HD = 3,

		/// <summary>
		///		4k resolution.
		/// </summary>
		ULTRA_HD = 4,

		/// <summary>
		///		Custom resolution.
		/// </summary>
		CUSTOM = 5
	}
}
