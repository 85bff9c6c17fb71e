using System.Diagnostics.CodeAnalysis;

namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Information on the validity of a material name.
    /// </summary>
    public sealed class MaterialNameValidationResult
    {
        /// <summary>
        /// Returns whether the name supplied is valid.
        /// </summary>
        public bool IsNameValid { get; init; }

        /// <summary>
        /// If duplicates were found returns the amount. Returns 0 otherwise.
        /// </summary>
        public int NumberOfNameDuplicates { get; init; }

        /// <summary>
        /// If <see cref="NumberOfNameDuplicates" /> is greater than zero,
        /// returns <see langword="true" /> otherwise <see langword="false" />.
        /// </summary>
        public bool NameExists => NumberOfNameDuplicates > 0;

        /// <summary>
        /// If <see cref="IsNameValid" /> is <see langword="false" />,
        /// contains an error message otherwise null.
        /// </summary>
        public string? ErrorMessage { get; init; }
    }
}
