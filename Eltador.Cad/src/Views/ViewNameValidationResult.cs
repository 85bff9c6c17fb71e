using System.Diagnostics.CodeAnalysis;

namespace Eltador.Cad.Views
{
    /// <summary>
    /// Information on the validity of a view name.
    /// </summary>
    public sealed class ViewNameValidationResult
    {
        /// <summary>
        /// Returns whether the name supplied is valid.
        /// </summary>
        [MemberNotNullWhen(false, nameof(ErrorMessage))]
        public required bool IsNameValid { get; init; }

        /// <summary>
        /// If <see cref="IsNameValid" /> is <see langword="false" />,
        /// contains an error message otherwise null.
        /// </summary>
        public string? ErrorMessage { get; init; }
    }
}
