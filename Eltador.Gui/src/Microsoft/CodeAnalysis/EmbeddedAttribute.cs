namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates the attributed type is to be re-defined in consuming projects.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
