/*
 * Tracks the light currently being parsed for one element and gathers finished lights as exported
 * sub-instances. The pass sets CurrentInstance when a light begins, maps parameters into it,
 * assigns the parsed light and transformation, then adds its model instance to SubInstances and
 * clears CurrentInstance. Ids combine element guid and light index, so several lights of one
 * element stay distinct.
 */
using Eltador.Cad.ExportedWorld;
using GlmSharp;
using System;
using System.Collections.Generic;

#nullable enable
namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    public class LightElement
    {
        public LightInstance? CurrentInstance { get; set; }
        public List<ExportedModelInstance> SubInstances { get; set; } = new();

        public record LightInstanceId(Guid ElementId, int LightIndex)
        {
            public override string ToString()
            {
                // For element guid G and index 2 this yields the text of G followed by "_2".
                return ElementId + "_" + LightIndex;
            }
        }

        public class LightInstance
        {
            public ExportId LightId { get; }
            public ArchicadApi.LightParams LightParams { get; set; }
            public List<KeyValuePair<string, object>> Params { get; set; }
            public ExportedLight? Light { get; set; }
            public dmat4 Transformation { get; set; }

            public LightInstance(Guid elementId, int lightIndex)
            {
                // The record compares by value, so the same element and index always produce equal
                // inner ids.
                LightId = new ExportId(new LightInstanceId(elementId, lightIndex));
                Params = new List<KeyValuePair<string, object>>();
            }

            private ExportedModelDefinition CreateDefinition()
            {
                // Light is only non-null after a successful TryParseLight, which is the only case
                // in which the pass calls CreateModelInstance.
                return new ExportedModelDefinition()
                {
                    Id = LightId,
                    Content = Light!,
                };
            }

            public ExportedModelInstance CreateModelInstance()
            {
                return new ExportedModelInstance()
                {
                    Id = LightId,
                    PersistentId = [LightId.Id.ToString()],
                    Definition = CreateDefinition(),
                    IsLayerVisible = true,
                    IsVisible = true,
                    Transformation = Transformation,
                };
            }
        }
    }
}
