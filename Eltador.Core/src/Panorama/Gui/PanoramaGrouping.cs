namespace Eltador.Panorama.Gui
{
	/// <summary>
	///     Denotes a grouping for the panorama dialog.
	/// </summary>
	public enum PanoramaGrouping
	{
		/// <summary>
		///     Group the panoramas by the project of origin.
		/// </summary>
		BY_PROJECT,

		/// <summary>
		///     Group the panoramas by the date of creation.
		/// </summary>
		BY_DATE
	}
}
