using Eltador.WorldExport;

namespace Eltador.Archicad.Plugin.Export
{
    /// <summary>
    /// Lets consumers reach the GenId cache without depending on the concrete tree class.
    /// </summary>
    public interface IArchicadModifiableWorldTree : IModifiableWorldTree
    {
        /// <summary>
        /// This caches unique ids to archicad object ids (also known as GenId) and their corresponding
        /// Instances as required e.g. by <see cref="Eltador.Cad.RenderingSync.IRenderingQuality.NotifyElementChanged"/>
        /// </summary>
        ArchicadGenIdCache GenIdCache { get; set; }
    }
}
