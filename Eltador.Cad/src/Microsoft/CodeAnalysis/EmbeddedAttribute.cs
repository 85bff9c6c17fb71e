using System;

namespace Microsoft.CodeAnalysis;

/// <summary>
/// Indicates that the compiler generated the target code.
/// </summary>
internal sealed class EmbeddedAttribute : Attribute
{ }
