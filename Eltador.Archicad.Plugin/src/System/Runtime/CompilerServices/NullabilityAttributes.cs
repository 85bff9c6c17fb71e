#nullable enable

namespace System.Runtime.CompilerServices
{
    /// <summary>Specifies that a type that includes a nullable reference type may be compiled.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>Gets the array of nullable attributes.</summary>
        public readonly byte[] NullableFlags;

        /// <summary>Initializes a new instance of the <see cref="NullableAttribute"/> class with the specified flag that is repeated for every reference type.</summary>
        /// <param name="b">A byte that is used to denote the nullability of all type references.</param>
        /// <remarks>If all reference types have the same nullability and this nullability can be stored in a byte, use this constructor.</remarks>
        public NullableAttribute(byte b)
        {
            // A single flag means the same nullability applies to every type reference in the
            // declaration.
            NullableFlags = new byte[] { b };
        }

        /// <summary>Initializes a new instance of the <see cref="NullableAttribute"/> class with the specified array.</summary>
        /// <param name="b">An array of values that correspond to the type references. If all types have oblivious nullability and all the type attributes are the same, then only one value is used. In cases where a reference type has a redundant type name (such as a type parameter whose name is specified in the <see cref="NullableAttribute"/>), zero is used to denote the oblivious nullability of the redundant type name.</param>
        /// <remarks>If the different reference types do not have the same nullability, use this constructor. If the array is of length 1, the flag is applied to all type references and all other nullable attributes are ignored.</remarks>
        public NullableAttribute(byte[] b)
        {
            // The array is stored as given, not copied, so callers must not change it afterwards.
            NullableFlags = b;
        }
    }

    /// <summary>Specifies the default nullability of the type references within a declaration.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="NullableContextAttribute"/> class.</summary>
        /// <param name="b">A byte that is used to denote the nullability of all type references.</param>
        public NullableContextAttribute(byte b)
        {
            // The flag sets the default nullability, used where no NullableAttribute on a member
            // overrides it.
            Flag = b;
        }

        /// <summary>Gets the nullability flag.</summary>
        public byte Flag;
    }
}
