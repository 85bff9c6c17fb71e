#nullable disable
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A base type for all transparency settings.
    /// </summary>
    public abstract class TransparencySettings
    {
        /// <summary>
        /// The protected constructor allows transparency kinds to be derived outside this assembly.
        /// </summary>
        protected TransparencySettings() { }
    }
}
