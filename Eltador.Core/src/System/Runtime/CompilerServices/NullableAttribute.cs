#nullable enable

#pragma warning disable BC0001

namespace System.Runtime.CompilerServices
{
    #region Eltador coding guideline relevant changes
    // - API compatiblity analyzers skipped because method is for internal use only
    #endregion Eltador coding guideline relevant changes

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>Initializes the attribute with a single byte.</summary>
        /// <param name="flag">A byte.</param>
        public NullableAttribute(byte flag)
        {
            // A single flag applies one nullability state to the whole type.
            NullableFlags = new[] { flag };
        }

        /// <summary>Initializes the attribute with an array of bytes.</summary>
        /// <param name="flags">An array of bytes.</param>
        public NullableAttribute(byte[] flags)
        {
            // Each byte describes one part of the type, such as its generic arguments, in order.
            NullableFlags = flags;
        }
    }




    /// <summary>
    /// Attribute emitted by the compiler to mark a type or member as nullable-aware, when the language
    /// features used does not support or can't encode this information. Code and providers are expected to be specify
    /// workarounds to manually respect this constraint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Sets the default nullability for members inside the marked scope.
        /// </summary>
        public NullableContextAttribute(byte flag)
        {
            // Flag is assumed to be declared in another part of this partial class.
            Flag = flag;
        }
    }
}
