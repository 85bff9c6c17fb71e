namespace Eltador.BasicTypes
{
	/// <summary>
	///		Denotes a rendering quality setting
	/// </summary>
	public enum RenderQuality
	{
		/// <summary>
		///		Denotes the draft or fast quality mode
		/// </summary>
		DRAFT,

		/// <summary>
		///		Denotes the medium quality mode
		/// </summary>
		MEDIUM,

		/// <summary>
		///		Denotes the normal high quality mode
		/// </summary>
		HIGH,

		/// <summary>
		///		Denotes the extra ultra high quality mode
		/// </summary>
		ULTRA
	}
}
