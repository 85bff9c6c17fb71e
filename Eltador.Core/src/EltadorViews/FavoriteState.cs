/*
 * Versionable view data marking a view as favorite, identified as FavoriteState version 1.
 */
using System;

namespace Eltador.EltadorViews
{
    public class FavoriteState : IVersionableData
    {
        public bool IsFavorite { get; set; }

        public string TypeName { get; } = nameof(FavoriteState);

        public int Version { get; } = 1;
    }
}
