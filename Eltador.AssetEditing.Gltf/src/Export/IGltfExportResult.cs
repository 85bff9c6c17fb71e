/*
 * Exposes the warnings produced by an export as a read-only collection of strings.
 */
using System.Collections.Generic;

namespace Eltador.AssetEditing.Gltf.Export;

public interface IGltfExportResult
{
   IReadOnlyCollection<string> Warnings { get; }
}
