namespace System.Runtime.CompilerServices
{
    internal sealed partial class NullableContextAttribute
    {
        /// <summary>The default nullability state inside the marked scope.</summary>
        public readonly byte Flag;
    }
}
