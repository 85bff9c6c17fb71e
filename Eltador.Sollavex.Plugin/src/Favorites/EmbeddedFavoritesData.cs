/*
 * Wraps a single FavoritesData value in a class marked serializable.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Sollavex.Plugin.Favorites
{
    [Serializable]
    public class EmbeddedFavoritesData
    {
        /// <summary>
        /// Defaults to a new instance, so it is non-null until reassigned.
        /// </summary>
        public FavoritesData FavoritesData { get; set; } = new FavoritesData();
    }
}
