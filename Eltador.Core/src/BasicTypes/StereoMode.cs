namespace Eltador.BasicTypes
{
	/// <summary>
	///		Denotes which stereo rendering technique is used for stereo rendering
	/// </summary>
	public enum StereoMode
	{
		/// <summary>
		///		No stereo mode is used.
		/// </summary>
		NONE,

		/// <summary>
		///		Dual rendering is used for stereo images. The resulting image is half resolution on its width.
		/// </summary>
		DUAL_RENDERING_HALF_WIDTH,

		/// <summary>
		///		Dual rendering is used for stereo images. The resulting image is full resolution.
		/// </summary>
		DUAL_RENDERING_FULL_WIDTH
	}
}
