using Eltador.Cad.Assets;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// Immutable base structure for updating all aspects of the Asset Library.
    /// </summary>
    public class AssetLibrarySnapshot
    {
        #region Properties

        /// <summary>
        /// Set only through the object initializer; the snapshot is not changed after construction.
        /// </summary>
        public AssetSourceType Source { get; init; }

        public string SearchTerm { get; init; }

        /// <summary>
        /// Null when no category is active; only the first active one is returned.
        /// </summary>
        public QueryGroupSnapshot ActiveCategory => Categories.FirstOrDefault(g => g.IsActive);
        public IEnumerable<QueryGroupSnapshot> ActiveTags => Tags.Where(g => g.IsActive);
        /// <summary>
        /// Variants found by the query, i.e the input to pagination. (Amount of all matching results in the back end database)
        /// </summary>
        public int AllVariantsCount { get; init; }
        public IReadOnlyList<AssetViewModelLazyLoader> Assets { get; init; }
        public IReadOnlyList<QueryGroupSnapshot> Categories { get; init; }
        public IReadOnlyList<QueryGroupSnapshot> Tags { get; init; }

        #endregion Properties
    }
}
