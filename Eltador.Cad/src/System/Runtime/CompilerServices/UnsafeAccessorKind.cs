namespace System.Runtime.CompilerServices;

/// <summary>
/// Represents the unsafe accessor kind.
/// </summary>
internal enum UnsafeAccessorKind
{
    /// <summary>
    /// The unsafe accessor kind represents a constructor.
    /// </summary>
    Constructor,
    /// <summary>
    /// The unsafe accessor kind represents a method.
    /// </summary>
    Method,
    /// <summary>
    /// The unsafe accessor kind represents a static method.
    /// </summary>
    StaticMethod,
    /// <summary>
    /// The unsafe accessor kind represents a field.
    /// </summary>
    Field,
    /// <summary>
    /// The unsafe accessor kind represents a static field.
    /// </summary>
    StaticField
}
