namespace Eltador.BasicTypes
{
	/// <summary>
	///		Denotes the resolution of a panorama shot
	/// </summary>
	public enum PanoramaResolution
	{
		/// <summary>
		///		1024 square panorama
		/// </summary>
		_1024,

		/// <summary>
		///		2048 square panorama
		/// </summary>
		_2048,

		/// <summary>
		///		4096 square panorama
		/// </summary>
		_4096,

		/// <summary>
		///		8192 square panorama
		/// </summary>
		_8192
	}
}
