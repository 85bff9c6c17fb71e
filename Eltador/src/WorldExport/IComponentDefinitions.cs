/*
 * Stores and looks up model definitions by ExportId; TryGetValue gives a non-null definition
 * whenever it returns true.
 */
using Eltador.Cad.ExportedWorld;

using System.Diagnostics.CodeAnalysis;

namespace Eltador.WorldExport
{
    public interface IComponentDefinitions
    {
        ExportedModelDefinition this[ExportId id] { get; set; }

        bool TryGetValue(ExportId id, [NotNullWhen(true)] out ExportedModelDefinition? definition);
    }
}
