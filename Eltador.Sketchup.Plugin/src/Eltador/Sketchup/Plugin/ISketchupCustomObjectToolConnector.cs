/*
 * Declares the calls an edit tool makes for custom objects: preview or save data with a dmat4
 * transformation, enter a component instance, restore the selected instance and update after
 * deactivation.
 */
using Eltador.Cad.CustomObjects;
using Eltador.Sketchup.Plugin.Tools;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.Plugin;

public interface ISketchupCustomObjectToolConnector
{
    void SetPreviewData(CustomObject data, dmat4 transformation);

    void SaveData(CustomObject data, dmat4 transformation);

    void UpdateAfterToolDeactivation(EditCustomObjectTool tool);

    void RestoreSelectedInstance();

    void EnterTool(IComponentInstance instance);
}
