/*
 * Interop form of a node in the object hierarchy: ids, a hierarchy type, a 4x4 double transform, a
 * symbol scale factor, and one-byte visibility and read-only flags. Unmarshal picks the
 * render-queue model type from HierarchyType.
 */
using System;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct HierarchyObject
    {
        public readonly Guid ObjectId;
        public readonly Guid DefinitionId;
        public readonly HierarchyType HierarchyType;
        /// <summary>
        /// A GlmSharp 4x4 matrix of doubles, assigned by value into the model.
        /// </summary>
        public readonly dmat4 Transform;
        public readonly double SymbolScaleFactor;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsVisible;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsReadonly;

        public HierarchyObject(
            Guid objectId,
            Guid definitionId,
            HierarchyType hierarchyType,
            dmat4 transform,
            double symbolScaleFactor,
            bool isVisible,
            bool isReadonly)
        {
            ObjectId = objectId;
            DefinitionId = definitionId;
            HierarchyType = hierarchyType;
            Transform = transform;
            IsVisible = isVisible;
            SymbolScaleFactor = symbolScaleFactor;
            IsReadonly = isReadonly;
        }

        /// <summary>
        /// Only the Symbol type yields a SymbolObject, which also keeps SymbolScaleFactor; every
        /// other type becomes a plain HierarchyObject and drops the factor. Both keep
        /// HierarchyType, so callers can still test it after unmarshaling.
        /// </summary>
        public RenderQueue.Models.HierarchyObject Unmarshal() => HierarchyType == HierarchyType.Symbol
            ? new RenderQueue.Models.SymbolObject
            {
                ObjectId = ObjectId,
                DefinitionId = DefinitionId,
                HierarchyType = HierarchyType,
                Transform = Transform,
                SymbolScaleFactor = SymbolScaleFactor,
                IsVisible = IsVisible,
                IsReadonly = IsReadonly
            }
            : new RenderQueue.Models.HierarchyObject
            {
                ObjectId = ObjectId,
                DefinitionId = DefinitionId,
                HierarchyType = HierarchyType,
                Transform = Transform,
                IsVisible = IsVisible,
                IsReadonly = IsReadonly
            };
    }
}
