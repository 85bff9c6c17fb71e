/*
 * Defines callback shapes and native record structs for render queue events, in which every
 * callback receives an EventMetadata and most add a VgsId or a payload. The callbacks come in
 * pairs for listener setup and setdown and for change block begin and end, plus three for asset
 * and heliodon changes. An asset change arrives as an AssetHierarchy made of a layer object, a
 * span of hierarchy objects and the asset itself. Nested Unmarshal methods convert each part into
 * RenderQueue.Models types.
 */
using Eltador.Cad.Assets;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeRenderQueueApi
{
    /// <summary>
    /// Every callback takes its arguments by reference through in, and EventMetadata is the first
    /// parameter in all seven shapes.
    /// </summary>
    public delegate void OnListenerSetup(in EventMetadata metadata);
    public delegate void OnListenerSetdown(in EventMetadata metadata);

    /// <summary>
    /// Begin and end both carry a VgsId for the change, so a handler can match each end to the
    /// begin that it closes.
    /// </summary>
    public delegate void OnChangeBlockBegin(in EventMetadata metadata, in VgsId changeId);
    public delegate void OnChangeBlockEnd(in EventMetadata metadata, in VgsId changeId);

    public delegate void OnAssetChanged(in EventMetadata metadata, in AssetHierarchy assetHierarchy);
    /// <summary>
    /// Heliodon add delivers the raw native heliodon, which NativeViewApi.RawHeliodon.Unmarshal can
    /// turn into a model, while remove carries only the id.
    /// </summary>
    public delegate void OnHeliodonAdd(in EventMetadata metadata, in VgsId heliodonId, in NativeViewApi.RawHeliodon rawHeliodon);
    public delegate void OnHeliodonRemove(in EventMetadata metadata, in VgsId heliodonId);

    /// <summary>
    /// Native layout of one hierarchy node: object and definition ids, hierarchy kind, a 4x4 double
    /// transform, a symbol scale, and visibility and read-only flags stored as marshaling Bools.
    /// </summary>
    public readonly struct HierarchyObject
    {
        public readonly Guid ObjectId;
        public readonly Guid DefinitionId;
        public readonly HierarchyType HierarchyType;
        public readonly dmat4 Transform;
        public readonly double SymbolScaleFactor;
        public readonly Eltador.Marshaling.Bool IsVisible;
        public readonly Eltador.Marshaling.Bool IsReadonly;

        /// <summary>
        /// The bool arguments convert into marshaling Bool fields; the assignment order differs
        /// from the field order, which has no effect because each field is set exactly once.
        /// </summary>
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
        /// Chooses the model type from HierarchyType. Symbol yields a SymbolObject, which also
        /// receives SymbolScaleFactor, and any other kind yields a plain HierarchyObject built
        /// without that value. For example, a non-symbol node with scale 2.0 becomes a model that
        /// does not have that 2.0.
        /// </summary>
        public RenderQueue.Models.HierarchyObject Unmarshal()
        {
            return HierarchyType == HierarchyType.Symbol
                ? new SymbolObject()
                {
                    ObjectId = ObjectId,
                    DefinitionId = DefinitionId,
                    HierarchyType = HierarchyType,
                    Transform = Transform,
                    SymbolScaleFactor = SymbolScaleFactor,
                    IsVisible = IsVisible,
                    IsReadonly = IsReadonly
                }
                : new RenderQueue.Models.HierarchyObject()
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


    /// <summary>
    /// Native layout of an asset: its own HierarchyObject plus the asset id, the source type and
    /// the parametric options text as a char span.
    /// </summary>
    public readonly struct AssetObject
    {
        public readonly Guid AssetId;
        public readonly AssetSourceType SourceType;
        public readonly HierarchyObject HierarchyObject;
        public readonly UnmanagedSpan<char> ParametricOptionsData;

        public AssetObject(Guid assetId, AssetSourceType sourceType, HierarchyObject hierarchyObject, UnmanagedSpan<char> parametricOptionsData)
        {
            AssetId = assetId;
            SourceType = sourceType;
            HierarchyObject = hierarchyObject;
            ParametricOptionsData = parametricOptionsData;
        }

        /// <summary>
        /// Unmarshals the nested HierarchyObject first, then turns empty options text into null.
        /// This is the opposite of the scope rule in NativeEmbeddedDataApi: "" becomes null, and
        /// any non-empty text stays as it is.
        /// </summary>
        public RenderQueue.Models.AssetObject Unmarshal()
        {
            var optionsData = ParametricOptionsData.GetString();
            return new RenderQueue.Models.AssetObject(HierarchyObject.Unmarshal())
            {
                AssetId = AssetId,
                SourceType = SourceType,
                ParametricOptionsData = string.IsNullOrEmpty(optionsData) ? null : optionsData
            };
        }
    }

    /// <summary>
    /// The whole payload of OnAssetChanged; Hierarchy is a span whose elements are converted one by
    /// one.
    /// </summary>
    public readonly struct AssetHierarchy
    {
        public readonly VgsId AssetInstanceId;
        public readonly HierarchyObject LayerObject;
        public readonly UnmanagedSpan<HierarchyObject> Hierarchy;
        public readonly AssetObject Asset;

        public AssetHierarchy(VgsId assetInstanceId, HierarchyObject layerObject, UnmanagedSpan<HierarchyObject> hierarchy, AssetObject asset)
        {
            AssetInstanceId = assetInstanceId;
            LayerObject = layerObject;
            Hierarchy = hierarchy;
            Asset = asset;
        }

        /// <summary>
        /// Converts each part independently, passing h.Unmarshal to ToArray as the per-element
        /// selector so that the hierarchy becomes an array of models instead of staying a span.
        /// </summary>
        public RenderQueue.Models.AssetHierarchy Unmarshal()
        {
            return new RenderQueue.Models.AssetHierarchy(AssetInstanceId, LayerObject.Unmarshal(), Hierarchy.ToArray(h => h.Unmarshal()), Asset.Unmarshal());
        }
    }
}
