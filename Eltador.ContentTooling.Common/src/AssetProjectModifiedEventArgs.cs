using System;

namespace Eltador.ContentTooling.Common
{
    /// <summary>
    /// Tells the listeners of <see cref="IActiveAssetProjectProvider.ActiveProjectModified"/> which area of the
    /// active project was changed, and for regenerated output, which edit led to it.
    /// </summary>
    public class AssetProjectModifiedEventArgs : EventArgs
    {
        public AssetProjectModifiedEventArgs(ModificationArea modifiedArea, ModificationArea? causedBy = null)
        {
            ModifiedArea = modifiedArea;
            CausedBy = causedBy;
        }

        /// <summary>
        /// The area of the project that was changed.
        /// </summary>
        public ModificationArea ModifiedArea { get; }

        /// <summary>
        /// The area whose change led to this one, or null when no single area did.
        /// </summary>
        public ModificationArea? CausedBy { get; }
    }
}
