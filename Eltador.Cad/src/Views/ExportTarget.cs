namespace Eltador.Cad.Views
{
    /// <summary>
    /// Defines a target of export operations.
    /// </summary>
    public enum ExportTarget
    {
        /// <summary>
        /// The current 'Eltador' instance.
        /// </summary>
        Eltador,

        /// <summary>
        /// A 'VRayScene'.
        /// </summary>
        VRayScene
    }
}
