/*
 * Stores parametric-option text on a component instance under one attribute dictionary and key,
 * and reads it back. ReadFrom yields null when the dictionary is absent, and WriteTo creates the
 * dictionary if needed and stores an empty string in place of null.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class ParametricOptionsSerializer
    {
        public const string DictionaryName = "Eltador.ParametricOptions";
        public const string DataKey = "Data";

        public string ReadFrom(IComponentInstance instance)
        {
            IAttributeDictionary dictionary = instance.AttributeDictionary(DictionaryName);
            // ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
            return dictionary?[DataKey];
        }

        public void WriteTo(IComponentInstance instance, string parametricOptionsData)
        {
            IAttributeDictionary dictionary = instance.AttributeDictionary(DictionaryName, create: true);
            dictionary[DataKey] = parametricOptionsData ?? string.Empty;
        }
    }
}
