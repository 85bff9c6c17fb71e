using Eltador.WorldExport;

namespace Eltador.Archicad.Plugin.Export
{
    /// <summary>
    /// Target structure of all world exports. This version exists for transient data cached at export time.
    /// </summary>
    public class ArchicadModifiableWorldTree : ModifiableWorldTree, IArchicadModifiableWorldTree
    {
        /// <summary>
        /// The cache is dropped together with the tree, so after Clear any lookup must first see a
        /// null GenIdCache.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Null, not an empty cache, marks that no export has populated it since the last
            // clear.
            GenIdCache = null;
        }

        /// <summary>
        /// This caches unique ids to archicad object ids (also known as GenId) and their corresponding
        /// Instances as required e.g. by <see cref="IRenderingQuality.NotifyElementChanged"/>
        /// </summary>
        public ArchicadGenIdCache GenIdCache { get; set; }
    }
}
