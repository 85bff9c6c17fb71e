namespace System.Runtime.CompilerServices
{
    internal sealed partial class NullableAttribute
    {
        /// <summary>The nullability state of each part of the type, in order.</summary>
        public readonly byte[] NullableFlags;
    }
}
