/*
 * Holds a single dictionary name that can be set only at initialization.
 */
namespace Eltador.Sketchup.Plugin
{
    public class EmbeddedDataObjectConfiguration
    {
        public string DictionaryName { get; init; }
    }
}
