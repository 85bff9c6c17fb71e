/*
 * Turns item completion counts into one percentage for the export progress. Materials fill 0 to 50
 * and objects fill 50 to 100. Each total must be set before its finish reports begin.
 */
using Eltador.Cad;
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.RenderingSync
{
    public class ProgressReporter : IProgressReporter
    {
        private readonly ISynchronizedExportProgress _exportProgress;
        private int _finishedMaterials;
        private int _finishedObjects;

        public int TotalNumOfMaterials { get; set; }
        public int TotalNumOfObjects { get; set; }

        public ProgressReporter(ISynchronizedExportProgress exportProgress)
        {
            _exportProgress = exportProgress;
        }

        public void ReportMaterialFinished()
        {
            _finishedMaterials++;
            // Uses integer math, so 3 of 4 materials gives 3*50/4 = 37; a total of zero throws
            // DivideByZeroException.
            var progress = new ProgressInfo(_finishedMaterials * 50 / TotalNumOfMaterials, Commands.Start_Progress_Materials_Name);
            _exportProgress.ReportProgress(progress);
        }

        public void ReportObjectFinished()
        {
            _finishedObjects++;
            // For example, 2 of 8 objects gives 50 + 12 = 62.
            var progress = new ProgressInfo(50 + (_finishedObjects * 50 / TotalNumOfObjects), Commands.Start_Progress_Geometry_Name);
            _exportProgress.ReportProgress(progress);
        }
    }
}
