using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Archicad.Plugin.RenderingSync.Lights;
using Eltador.Cad.ExportedWorld;
using GlmSharp;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    /// <summary>
    /// Collects the bodies and lights of one host element into a single instance. A fresh pass is
    /// created for each element.
    /// </summary>
    public class GeometryElementParsingPass : IGeometryElementParsingPass
    {
        private readonly LightElement _lights = new();
        private readonly GeometryBody _bodies = new();

        private readonly IArchicadLightParser _lightParser;
        private readonly IArchicadGeometryBodyParser _bodyParser;
        private readonly ILogger _logger;
        /// <summary>
        /// Stays 0 unless OnLocation sets it to PhysLight.
        /// </summary>
        private FamilyClass _family = FamilyClass.UNDEFINED;

        public GeometryElementParsingPass(
            IArchicadLightParser lightParser,
            IArchicadGeometryBodyParser bodyParser,
            ILogger logger)
        {
            _lightParser = lightParser;
            _bodyParser = bodyParser;
            _logger = logger;
        }

        /// <summary>
        /// Parses the body geometry using the provided vertices, texture UVs, surface triangles and their material IDs
        /// Per body this method is called once
        /// </summary>
        public void ParseBodyGeometryData(
            VertexParams[] vertices,
            UvCoordinateParams[] uvs,
            int numPolygons,
            int[] polygonSizes,
            int[] polygonMaterials,
            VectorParams[] polygonNormals,
            int[] edges)
        {
            var sharedContainer = new SharedGeometryBufferContainer
            {
                VertexBuffer = vertices,
                IndexBuffer = edges,
                NormalBuffer = polygonNormals,
                UvBuffer = uvs
            };

            var bodyFaces = _bodyParser.ParseToFaces(
                sharedContainer,
                numPolygons,
                polygonSizes,
                polygonMaterials);

            // Faces from every body of the element are collected in one list.
            _bodies.Faces.AddRange(bodyFaces);
        }

        /// <summary>
        /// Setups up the parsing of the attached and selected light parameters.
        /// Per light this method is called once
        /// </summary>
        public bool SetupLightParsing(LightParams lightParams, Guid elementId, int lightIndex)
        {
            _logger.LogDebug($"Light: {lightParams.Type} / {lightParams.Pos} / {lightParams.LightRgb}");

            // Only one light is parsed at a time. Parameters and ParseLight apply to this current
            // instance until ParseLight clears it.
            _lights.CurrentInstance = new LightElement.LightInstance(elementId, lightIndex)
            {
                LightParams = lightParams
            };
            // Always true, so the session never skips an element because of this call.
            return true;
        }

        public void ApplyLightParameters(API_ParameterListGroup parameterListGroup)
        {
            // Requires SetupLightParsing first, otherwise CurrentInstance is null here.
            ArchicadApi.ParameterListMapper.Map(ref parameterListGroup, _lights.CurrentInstance.Params);
        }

        /// <summary>
        /// Parses the light and adds it to the shared models and instances list.
        /// Per light this method is called once
        /// </summary>
        public void ParseLight()
        {
            // A light that fails to parse is dropped without any message, but the current instance
            // is still cleared.
            if (_lightParser.TryParseLight(
                _lights.CurrentInstance.LightParams,
                _lights.CurrentInstance.Params,
                out var transform,
                out var light))
            {
                _lights.CurrentInstance.Light = light;
                _lights.CurrentInstance.Transformation = transform;
                _lights.SubInstances.Add(_lights.CurrentInstance.CreateModelInstance());
            }
            _lights.CurrentInstance = null;
        }

        public void OnLocation()
        {
            _family = FamilyClass.LIGHTING_FIXTURES;
        }

        /// <summary>
        /// Create <see cref="ExportedModelInstance"/> with <see cref="GeometryBody"/> and its all parsed <see cref="LightElement.LightInstance"/>s.
        /// </summary>
        /// <param name="id">The id of parsed Archicad element.</param>
        public ExportedModelInstance CreateModelInstance(Guid id)
        {
            // Identity transform: body vertices are expected to be already in place, and lights
            // carry their own transforms.
            return new ExportedModelInstance()
            {
                Id = new ExportId(id),
                PersistentId = [id.ToString()],
                Definition = CreateDefinition(id),
                IsLayerVisible = true,
                IsVisible = true,
                Transformation = dmat4.Identity,
                FamilyClass = _family
            };
        }

        private ExportedGeometry CreateGeometry()
        {
            return new ExportedGeometry
            {
                Faces = _bodies?.Faces.ToArray() ?? [],
            };
        }

        /// <summary>
        /// Create <see cref="ExportedModelDefinition"/> with <see cref="GeometryBody"/>'s geometry
        /// and its all parsed <see cref="LightElement.LightInstance"/>s.
        /// </summary>
        /// <param name="id">The id of parsed Archicad element.</param>
        private ExportedModelDefinition CreateDefinition(Guid id)
        {
            // Lights are sub-instances of the element's definition, so they move with the element.
            return new ExportedModelDefinition()
            {
                Id = new ExportId(id),
                Content = CreateGeometry(),
                SubInstances = _lights?.SubInstances.ToArray() ?? []
            };
        }
    }
}
