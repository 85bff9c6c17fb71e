namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A base class to describe the surface type under light.
    /// </summary>
    public abstract class AlbedoSettings
    {
        /// <summary>
        /// The protected constructor lets derived albedo kinds live outside this assembly.
        /// </summary>
        protected AlbedoSettings() { }
    }
}
