namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a type as being read-only
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
