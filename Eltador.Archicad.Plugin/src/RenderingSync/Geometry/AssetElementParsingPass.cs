/*
 * Adapts an AssetElement to the parsing-pass interface so the session can handle placed assets
 * like other elements. Only instance creation is supported; the body, light, parameter and
 * location callbacks all throw NotSupportedException.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Cad.ExportedWorld;
using GlmSharp;
using System;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    public class AssetElementParsingPass : IGeometryElementParsingPass
    {
        private readonly AssetElement _asset;

        public AssetElementParsingPass(AssetElement asset)
        {
            _asset = asset;
        }

        /// <summary>
        /// Delegates to the wrapped asset, so the instance gets the asset's converted world
        /// transform instead of the identity used for mesh elements.
        /// </summary>
        public ExportedModelInstance CreateModelInstance(Guid id)
        {
            return _asset.CreateModelInstance(id);
        }

        public void ParseBodyGeometryData(
            VertexParams[] vertices,
            UvCoordinateParams[] uvs,
            int numPolygons,
            int[] polygonSizes,
            int[] polygonMaterials,
            VectorParams[] polygonNormals,
            int[] edges)
        {
            // An asset pass holds no mesh of its own, so body geometry cannot be accepted here.
            throw new NotSupportedException();
        }

        public bool SetupLightParsing(LightParams lightParams, Guid elementId, int lightIndex)
        {
            throw new NotSupportedException();
        }

        public void ApplyLightParameters(API_ParameterListGroup parameterListGroup)
        {
            throw new NotSupportedException();
        }

        public void ParseLight()
        {
            throw new NotSupportedException();
        }

        public void OnLocation()
        {
            throw new NotSupportedException();
        }
    }
}
