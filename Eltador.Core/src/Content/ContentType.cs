namespace Eltador.Content
{
	/// <summary>
	/// An enumeration on content types that Eltador supports.
	/// </summary>
	public enum ContentType
	{
		/// <summary>
		/// An Asset.
		/// When adding to this list make sure to update <see cref="Collections.CollectionExtensions.ConvertContentType(Eltador.Content.ContentType)"/> as well.
		/// </summary>
		Asset,
		/// <summary>
		/// A Material.
		/// When adding to this list make sure to update <see cref="Collections.CollectionExtensions.ConvertContentType(Eltador.Content.ContentType)"/> as well.
		/// </summary>
		Material
	}
}
