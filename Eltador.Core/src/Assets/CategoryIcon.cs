/*
 * Immutable icon description: id, English name and path.
 */
using System;

namespace Eltador.Assets
{
    public readonly struct CategoryIcon
    {
        public Guid Id { get; init; }

        public string? EnglishName { get; init; }

        public string? Path { get; init; }
    }
}
