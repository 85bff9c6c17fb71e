/*
 * Declares an empty, sealed, internal attribute class named EmbeddedAttribute in the
 * Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
