/*
 * A do-nothing progress reporter: totals always read zero, assignments are discarded and finish
 * reports are ignored.
 */
namespace Eltador.Archicad.Plugin.RenderingSync
{
    public class NullProgressReporter : IProgressReporter
    {
        public int TotalNumOfMaterials { get => 0; set { } }
        public int TotalNumOfObjects { get => 0; set { } }

        public void ReportMaterialFinished()
        {
        }

        public void ReportObjectFinished()
        {
        }
    }
}
