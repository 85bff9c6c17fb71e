using System;
using System.Collections.Generic;

namespace Eltador.Assets
{
	/// <summary>
	/// Manages the collection of variants that a user has favorized.
	/// </summary>
	public interface IFavoritesManager
	{
		/// <summary>
		/// Raised whenever the favorite state of a variant has changed.
		/// </summary>
		event EventHandler<VariantChangedEventArgs> VariantFavoriteStateChanged;

		/// <summary>
		/// Builds an index of all favorite variants and eventually ensures that all items in the index are still available.
		/// </summary>
		void BuildIndex();

		/// <summary>
		/// Returns whether the specified variant has been added to favorites.
		/// </summary>
		bool IsFavorite(Guid variantId);

		/// <summary>
		/// Adds the specified variant to the favorites list.
		/// </summary>
		bool AddFavorite(Guid variantId);

		/// <summary>
		/// Removes the specified variant to the favorites list, returning whether the removal was successful.
		/// </summary>
		bool RemoveFavorite(Guid variantId);

		/// <summary>
		/// Stores the list of favorites to the assets definition file.
		/// </summary>
		void StoreFavorites();

		/// <summary>
		/// Gets the identifiers of all favorites.
		/// </summary>
		IEnumerable<Guid> GetIdentifiers();
	}
}
