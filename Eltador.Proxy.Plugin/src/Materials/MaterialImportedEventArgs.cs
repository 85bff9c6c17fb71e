using Eltador.Cad.Materials;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Material imported for notifying about the exchanged material once imported on the address space.
    /// </summary>
    public class MaterialImportedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// The material exchanged.
        /// </summary>
        public ICadMaterial Material { get; set; }

        /// <summary>
        /// The result of the import.
        /// </summary>
        public MaterialImportResult ImportResult { get; set; }
    }
}
