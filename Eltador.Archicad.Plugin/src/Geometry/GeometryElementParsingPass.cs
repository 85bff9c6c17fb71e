/*
 * Gathers everything reported for one Archicad element during export (body faces, lights and a
 * family class) and builds a single model instance from them. The body parser turns each set of
 * geometry buffers into faces, which are added to one shared face list. Each light goes through
 * SetupLightParsing, then optionally ApplyLightParameters, then ParseLight. These use a
 * current-light slot that must be set before parameters are applied or the light is parsed, and
 * that is cleared afterwards. CreateModelInstance copies faces and parsed lights into arrays, so
 * it should come after all callbacks for the element.
 */
using System;
using System.Collections.Generic;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Lights;
using Eltador.Cad.ExportedWorld;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Geometry;

public class GeometryElementParsingPass
{
    private readonly GeometryBody _bodies = new();
    private readonly IArchicadLightParser _lightParser;
    private readonly IArchicadGeometryBodyParser _bodyParser;
    private readonly ILogger _logger;

    private readonly LightElement _lights = new();
    /// <summary>
    /// Counts the lights of this element; together with the element guid it gives each light a
    /// distinct export id, for example indices 0 and 1 for the first two lights.
    /// </summary>
    private int _currentLightId;

    public GeometryElementParsingPass(IArchicadLightParser lightParser, IArchicadGeometryBodyParser bodyParser, ILogger logger)
    {
        _lightParser = lightParser;
        _bodyParser = bodyParser;
        _logger = logger;
    }

    #region Geometry

    public void ParseBodyGeometryData(VertexParams[] vertices, UvCoordinateParams[] uvs, int numPolygons,
        int[] polygonSizes, int[] polygonMaterials, VectorParams[] polygonNormals, int[] edges)
    {
        SharedGeometryBufferContainer buffers = new()
        {
            VertexBuffer = vertices,
            IndexBuffer = edges,
            NormalBuffer = polygonNormals,
            UvBuffer = uvs,
        };

        var faces = _bodyParser.ParseToFaces(buffers, numPolygons, polygonSizes, polygonMaterials);
        // Faces from every body of the element go into the same list, so several bodies end up in
        // one geometry.
        _bodies.Faces.AddRange(faces);
    }

    #endregion

    #region Lights

    public bool SetupLightParsing(ref LightParams lightParams, Guid elementId)
    {
        _logger.LogDebug($"Light: {lightParams.Type} / {lightParams.Pos} / {lightParams.LightRgb}");
        ExportId lightId = new(new { elementId, lightIndex = _currentLightId++ });
        _lights.CurrentInstance = new LightElement.LightInstance()
        {
            LightParams = lightParams, LightId = lightId
        };

        // The light is always accepted.
        return true;
    }

    public void ApplyLightParameters(API_ParameterListGroup parameterListGroup)
    {
        // Requires SetupLightParsing to have run first, because CurrentInstance is null before it
        // and after ParseLight.
        ParameterListMapper.Map(ref parameterListGroup, _lights.CurrentInstance.Params);
    }

    public void ParseLight()
    {
        if (_lightParser.TryParseLight(
                _lights.CurrentInstance.LightParams,
                _lights.CurrentInstance.Params,
                out var trafo,
                out var light))
        {
            _lights.CurrentInstance.Light = light;
            _lights.CurrentInstance.Transformation = trafo;

            _lights.SubInstances.Add(_lights.CurrentInstance.CreateModelInstance());
        }

        // The slot is cleared even when parsing fails, so a rejected light adds no sub-instance
        // and leaves nothing behind for the next light.
        _lights.CurrentInstance = null;
    }

    #endregion
    
    #region Information

    public void OnLocation()
    {
        _family = FamilyClass.Location;
    }

    #endregion

    #region Instances

    /// <summary>
    /// Keeps the enum's default value unless OnLocation was called for this element.
    /// </summary>
    private FamilyClass _family;

    public ExportedModelInstance CreateModelInstance(Guid id)
    {
        // The transformation is the identity, so geometry stays in the coordinates produced by the
        // body parser.
        ExportedModelInstance instance = new()
        {
            Id = new ExportId(id),
            Definition = CreateDefinition(id),
            IsLayerVisible = true,
            IsVisible = true,
            Transformation = dmat4.Identity,
            FamilyClass = _family
        };
        return instance;
    }

    #endregion

    #region Export

    private ExportedGeometry CreateGeometry()
    {
        ExportedGeometry geometry = new()
        {
            Faces = _bodies?.Faces.ToArray() ?? new ExportedFace[0] { }
        };

        return geometry;
    }

    private ExportedModelDefinition CreateDefinition(Guid id)
    {
        ExportedModelDefinition definition = new()
        {
            Id = new ExportId(new { id }),
            Content = CreateGeometry(),
            SubInstances = _lights?.SubInstances.ToArray() ?? new ExportedModelInstance[0] { }
        };

        return definition;
    }

    #endregion
}
