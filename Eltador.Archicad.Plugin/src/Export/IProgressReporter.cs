/*
 * Counts finished materials and objects against settable totals, so an export can report its
 * progress.
 */
namespace Eltador.Archicad.Plugin.Export
{
    public interface IProgressReporter
    {
        int TotalNumOfMaterials { get; set; }
        int TotalNumOfObjects { get; set; }
        void ReportMaterialFinished();
        void ReportObjectFinished();
    }
}
