/*
 * Holds the light currently being parsed for an element and the model instances of lights already
 * parsed.
 */
using System.Collections.Generic;
using Eltador.Archicad.ArchicadApi;
using Eltador.Cad.ExportedWorld;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Geometry;

public class LightElement
{
    /// <summary>
    /// Set while a light is between its begin and end callbacks, and null otherwise.
    /// </summary>
    public LightInstance CurrentInstance { get; set; }
    public List<ExportedModelInstance> SubInstances { get; set; } = new List<ExportedModelInstance>();

    public class LightInstance
    {
        public ExportId LightId { get; init; }

        public LightParams LightParams { get; set; }
        public ExportedLight Light { get; set; }
        public dmat4 Transformation { get; set; }
        /// <summary>
        /// Parameter name and value pairs, filled from the host's parameter list and passed to the
        /// light parser.
        /// </summary>
        public List<KeyValuePair<string, object>> Params { get; set; } = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// The definition and the instance share LightId, and the definition's content is the
        /// parsed light.
        /// </summary>
        private ExportedModelDefinition CreateDefinition() => new()
        {
            Id = LightId,
            Content = Light
        };

        /// <summary>
        /// Model instance that later gets added to the subInstances of the GeometryInstance, making it
        /// a subInstance of the enclosing element.
        /// </summary>
        public ExportedModelInstance CreateModelInstance() => new()
        {
            Id = LightId,
            Definition = CreateDefinition(),
            IsLayerVisible = true,
            IsVisible = true,
            Transformation = Transformation
        };
    }
}
