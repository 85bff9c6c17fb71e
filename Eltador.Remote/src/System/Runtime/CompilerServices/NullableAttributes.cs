/*
 * Declares a nullable-annotation attribute inside this assembly that keeps its flags as a byte
 * array; the single-byte constructor wraps one flag into a one-element array.
 */
using System;

#pragma warning disable IDE0130
namespace System.Runtime.CompilerServices;

[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field |
    AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue |
    AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
internal sealed partial class NullableAttribute : Attribute
{
    public NullableAttribute(byte c) => NullableFlags = new[] { c };
    public NullableAttribute(byte[] c) => NullableFlags = c;
}
