/*
 * Immutable user-defined category with its name, icon path and the ids of its assets.
 */
using System;
using System.Collections.Generic;

namespace Eltador.Assets
{
    public readonly struct CustomAssetsCategory
    {
        public Guid Id { get; init; }

        public string? Name { get; init; }

        public string? IconPath { get; init; }

        public IReadOnlyList<Guid>? Assets { get; init; }
    }
}
