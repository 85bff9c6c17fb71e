/*
 * Holds a single flag telling whether any layer changed.
 */
namespace Eltador.Sketchup.Plugin.Export
{
    public class ChangedLayers
    { 
        public bool HasChanges { get; set; }
    }
}
