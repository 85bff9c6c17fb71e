/*
 * Grass material parameters, a height and its variation, whose defaults come from the shared grass
 * straw settings. The material deserializer fills in these defaults for grass and carpet materials
 * that lack them.
 */
using System;
using System.Xml.Serialization;
using Eltador.Materials;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    public class SerializedGrassMaterial
    {
        public double Height { get; set; }

        public double HeightVariation { get; set; }

        public static SerializedGrassMaterial GetDefault()
        {
            var defaults = MaterialKeywordConstants.GrassStrawSettings;
            return new SerializedGrassMaterial() { Height = defaults.Height, HeightVariation = defaults.HeightVariation };
        }
    }
}
