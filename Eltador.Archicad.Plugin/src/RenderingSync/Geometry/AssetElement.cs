/*
 * Turns a placed asset's identifier, source kind, placement and parametric options into an
 * exported model instance. CreateModelInstance nests a definition whose content is the asset
 * reference, and converts the Archicad placement into a world matrix through ArchicadToWorldGraph.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using System;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    public class AssetElement
    {
        public string AssetId { get; init; }
        public AssetSourceType SourceType { get; init; }
        public ArchicadTransform Transform { get; init; }
        public string ParametricOptionsData { get; init; }

        /// <summary>
        /// Guid.Parse throws when AssetId is null or not GUID text, so a malformed id fails
        /// instance creation.
        /// </summary>
        private ExportedAsset CreateAsset()
        {
            return new ExportedAsset
            {
                Id = Guid.Parse(AssetId),
                Source = SourceType
            };
        }

        private ExportedModelDefinition CreateDefinition(Guid id)
        {
            return new ExportedModelDefinition
            {
                Id = new ExportId(id),
                Content = CreateAsset()
            };
        }

        /// <summary>
        /// Instance and definition share the element id. The parametric options copied here are
        /// what the session compares on the next export to decide whether a cached asset instance
        /// can be reused.
        /// </summary>
        public ExportedModelInstance CreateModelInstance(Guid id)
        {
            return new ExportedModelInstance
            {
                Id = new ExportId(id),
                PersistentId = [id.ToString()],
                Definition = CreateDefinition(id),
                IsLayerVisible = true,
                IsVisible = true,
                Transformation = ArchicadTransformations.ArchicadToWorldGraph(Transform),
                AssetParametricOptionsData = ParametricOptionsData
            };
        }
    }
}
