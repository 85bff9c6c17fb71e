/*
 * Mutable tree of exported model instances and definitions, rooted at RootInstance and looked up
 * by ExportId. Changes happen through Replace, which swaps an old object for a new one, and
 * through UpdateAll, which takes transform functions for definitions, instances and faces. The
 * TryGet methods give a non-null out value whenever they return true.
 */
using Eltador.Cad.ExportedWorld;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.WorldExport
{
    public interface IModifiableWorldTree
    {
        ExportedModelInstance RootInstance { get; }
        IComponentDefinitions CreateOverlayComponentDefinitions();

        void Clear();

        void Set(ExportedModelInstance rootInstance);

        ExportedModelDefinition GetDefinition(ExportId id);

        bool TryGetDefinition(ExportId id, [NotNullWhen(true)] out ExportedModelDefinition? def);

        bool TryGetParentOfInstance(
            ExportedModelInstance instance,
            [NotNullWhen(true)] out ExportedModelDefinition? parentDefinition
            );

        ExportedModelInstance GetInstance(ExportId id);

        bool TryGetInstance(ExportId id, [NotNullWhen(true)] out ExportedModelInstance? inst);

        void Replace(ExportedModelDefinition oldDefinition, ExportedModelDefinition newDefinition);

        /// <summary>
        /// ExportedModelInstance compares by reference, so a rebuilt copy with identical values is
        /// a different instance from the one stored.
        /// </summary>
        void Replace(ExportedModelInstance oldInstance, ExportedModelInstance newInstance);

        IEnumerable<ExportedModelDefinition> GetDefinitionsWithContentInLayer(ExportId layerId);

        void UpdateAll(
            System.Func<ExportedModelDefinition, ExportedModelDefinition> definitionFunction,
            System.Func<ExportedModelInstance, ExportedModelInstance> instanceFunc,
            System.Func<ExportedFace, ExportedFace> faceFunc
            );
    }
}
