/*
 * Declares an empty, sealed attribute visible only inside this assembly.
 */
using System;

#pragma warning disable IDE0130
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
#pragma warning restore IDE0130
