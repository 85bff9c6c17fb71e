using System.Resources;

#pragma warning disable CA1051
namespace Eltador.Ruby
{
    /// <summary>
    /// Representation of a callback return value
    /// </summary>
    public enum StRetval
    {
        /// <summary>
        /// The order sets each member's numeric value, which the native callback return codes must
        /// match.
        /// </summary>
        Continue,
        Stop,
        Delete,
        Check
    }
}
#pragma warning restore CA1051
