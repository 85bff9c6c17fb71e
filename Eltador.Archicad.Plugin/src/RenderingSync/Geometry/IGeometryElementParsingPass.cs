/*
 * Steps for parsing one element. They cover body geometry from vertex, UV, polygon, normal and
 * edge arrays; light setup, parameters and parsing; a location step; and creating the model
 * instance for an element GUID.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry;

public interface IGeometryElementParsingPass
{
    void ParseBodyGeometryData(
        VertexParams[] vertices,
        UvCoordinateParams[] uvs, int numPolygons,
        int[] polygonSizes,
        int[] polygonMaterials,
        VectorParams[] polygonNormals,
        int[] edges);

    bool SetupLightParsing(LightParams lightParams, Guid elementId, int lightIndex);

    void ApplyLightParameters(API_ParameterListGroup parameterListGroup);

    void ParseLight();

    void OnLocation();

    ExportedModelInstance CreateModelInstance(Guid id);
}
