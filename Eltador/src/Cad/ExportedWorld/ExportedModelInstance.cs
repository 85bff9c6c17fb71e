using GlmSharp;

using System.Runtime.CompilerServices;

namespace Eltador.Cad.ExportedWorld
{
    public sealed record ExportedModelInstance
    {
        public ExportId Id { get; init; }
        public string[] PersistentId { get; init; } = [];
        /// <summary>
        /// Instead of using the actual Definition, it might be more future proof to have a proper object tree here.
        /// In that case, the actual Definition should be moved out of the instance and the tree should resolve the actual definition.
        /// </summary>
        public string[] SceneHierarchyPath { get; init; } = [];
        public ExportId GroupId { get; init; }
        /// <summary>
        /// Note: only the first two instances should have definition be null and then it should be special root definition / special lights definition
        /// </summary>
        public ExportedModelDefinition Definition { get; init; } = new();
        /// <summary>
        /// Left unset, default(dmat4) is all zeros, not the identity matrix.
        /// </summary>
        public dmat4 Transformation { get; init; }
        public ExportId FrontMaterial { get; init; }
        public ExportId BackMaterial { get; init; }
        public ExportId Layer { get; init; }
        public string? LayerName { get; init; }
        public bool IsLayerVisible { get; init; }
        public bool IsVisible { get; init; }
        public bool IsReadonly { get; init; }
        public FamilyClass FamilyClass { get; init; }
        public string AssetParametricOptionsData { get; init; } = string.Empty;

        /// <summary>
        /// Reference equality replaces record value equality, so two instances with identical
        /// fields stay distinct keys.
        /// </summary>
        public bool Equals(ExportedModelInstance? other) => ReferenceEquals(this, other);

        /// <summary>
        /// Must agree with reference equality; RuntimeHelpers.GetHashCode ignores any overridden
        /// GetHashCode.
        /// </summary>
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    }
}
