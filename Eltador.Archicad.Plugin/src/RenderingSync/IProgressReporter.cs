/*
 * Holds material and object totals and takes one call per finished material or object.
 */
namespace Eltador.Archicad.Plugin.RenderingSync;

public interface IProgressReporter
{
    int TotalNumOfMaterials { get; set; }
    int TotalNumOfObjects { get; set; }

    void ReportMaterialFinished();
    void ReportObjectFinished();
}
