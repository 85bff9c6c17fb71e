#nullable enable
#pragma warning disable BC0001
using System;

namespace Microsoft.CodeAnalysis
{
    #region Eltador coding guideline relevant changes
    // - API compatiblity analyzers skipped because method is for internal use only
    #endregion Eltador coding guideline relevant changes

    internal sealed class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// Declared here because the target framework does not supply it; it marks types that are
        /// embedded in this assembly.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
