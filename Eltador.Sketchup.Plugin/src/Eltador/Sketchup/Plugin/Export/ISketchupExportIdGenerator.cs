using Eltador.Cad.ExportedWorld;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;


namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Interface to be implemented, in order to convert
/// Sketchup ids to Eltador ids
/// </summary>
public interface ISketchupExportIdGenerator
{
    /// <summary>
    /// Interface.Export
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>Returns the ExportId of given EntityId</returns>
    ExportId Export(EntityId? id);
    /// <summary>
    /// Interface.Export
    /// </summary>
    /// <param name="material">material</param>
    /// <returns>Returns the ExportId of given SketchupMaterial</returns>
    ExportId Export(IMaterial material);
    /// <summary>
    /// Interface.Export
    /// </summary>
    /// <param name="texture">texture</param>
    /// <returns>Returns the ExportId of given SketchupTexture</returns>
    ExportId Export(ITexture texture);
}
