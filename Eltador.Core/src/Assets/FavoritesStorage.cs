using System;

namespace Eltador.Assets
{
	/// <summary>
	///		Internal class for serializing favorites
	/// </summary>
	[Serializable]
	internal class FavoritesStorage
	{
		#region Construction

		/// <summary>
		///     Initializes a new instance of the
		///     <see cref="FavoritesStorage" />
		///     class.
		/// </summary>
		public FavoritesStorage()
		{
			// Starts with an empty array rather than null, so readers can enumerate Favorites
			// without a null check.
			Favorites = new Guid[] {};
		}

		/// <summary>
		///     Initializes a new instance of the
		///     <see cref="FavoritesStorage" />
		///     class.
		/// </summary>
		public FavoritesStorage(Guid[] favorites)
		{
			// The given array is stored as passed and may be null.
			Favorites = favorites;
		}

		#endregion

		#region Properties

		/// <summary>
		///     Gets or sets the list of favorites.
		/// </summary>
		public Guid[] Favorites { get; set; }

		#endregion
	}
}
