using System;
using System.Collections.Generic;

namespace Eltador.Content
{
	/// <summary>
	/// Manages new content items that are provided either by the currently logged in user or generic content provided via stores.
	/// </summary>
	public interface INewContentItemManager
	{
		/// <summary>
		/// From the content type get the correct items from the personal content and general content store.
		/// </summary>
		/// <param name="contentType">Content type used to derive which list to search in.</param>
		/// <returns>List of content items with new marker assigned.</returns>
		IEnumerable<Guid> GetNewItems(ContentType contentType);

		/// <summary>
		/// Checks whether the current id is contained in the materials or assets list. 
		/// </summary>
		/// <param name="contentType">Content type it should be determined by which list we should use to look in.</param>
		/// <param name="id">ID to check.</param>
		/// <returns>True if contained, false if not.</returns>
		bool IsNew(ContentType contentType, Guid id);

		/// <summary>
		/// Registers a collection of items as new.
		/// </summary>
		/// <param name="contentType">The <see cref="ContentType"/> of the items to register as new.</param>
		/// <param name="ids">A collection of ids.</param>
		void RegisterNewItems(ContentType contentType, IEnumerable<Guid> ids);
	}
}
