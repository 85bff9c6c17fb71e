/*
 * Immutable category from file data, with an optional asset count.
 */
using System;

namespace Eltador.Assets
{
    public readonly struct FileBasedCategoryData
    {
        public Guid Id { get; init; }

        public string? EnglishName { get; init; }

        public string? IconPath { get; init; }

        public int? Count { get; init; }
    }
}
