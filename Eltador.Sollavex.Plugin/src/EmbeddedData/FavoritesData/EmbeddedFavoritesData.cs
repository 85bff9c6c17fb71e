/*
 * Wraps one serializable FavoritesData, which starts as a freshly constructed instance, so a new
 * wrapper does not begin with a null value.
 */
using Eltador.Common.Infrastructure.Favorites;
using System;

namespace Eltador.Sollavex.Plugin.EmbeddedData.FavoritesData
{
    [Serializable]
    public class EmbeddedFavoritesData
    {
        public global::Eltador.Common.Infrastructure.Favorites.FavoritesData Favorites { get; set; } = new global::Eltador.Common.Infrastructure.Favorites.FavoritesData();
    }
}
