/*
 * Holds two IProgressReporter implementations. One ignores totals and reports. The other turns
 * finished counts into a percentage for IExportProgress, with materials filling 0 to 50 and
 * objects 50 to 100. Totals must be set before the first report.
 */
using System;
using Eltador.Cad;
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.Export
{
    public class NullProgressReporter : IProgressReporter
    {
        /// <summary>
        /// The setter discards the value and the getter always returns 0, as it does for objects on
        /// the next line.
        /// </summary>
        public int TotalNumOfMaterials { get => 0; set { } }
        public int TotalNumOfObjects { get => 0; set { } }

        public void ReportMaterialFinished()
        {
        }

        public void ReportObjectFinished()
        {
        }
    }

    public class ProgressReporter : IProgressReporter
    {
        private readonly IExportProgress _progessReporter;
        private int _finishedMaterials;
        private int _finishedObjects;

        public int TotalNumOfMaterials { get; set; }
        public int TotalNumOfObjects { get; set; }

        public ProgressReporter(IExportProgress progessReporter)
        {
            _progessReporter = progessReporter;
        }

        public void ReportMaterialFinished()
        {
            _finishedMaterials++;
            // Integer math truncates: with 8 materials, the third one finished gives 3 * 50 / 8 =
            // 18.
            var materialProgress = _finishedMaterials * 50 / TotalNumOfMaterials;
            var materialProgressInfo = new ProgressInfo() { Description = Commands.Start_Progress_Materials_Name, Progress = materialProgress };
            _progessReporter.ReportProgress(materialProgressInfo);
        }

        public void ReportObjectFinished()
        {
            _finishedObjects++;
            // The offset of 50 places object progress after materials: 4 of 10 objects gives 50 +
            // 4 * 50 / 10 = 70.
            var objectProgress = 50 + _finishedObjects * 50 / TotalNumOfObjects;
            var objectProgressInfo = new ProgressInfo() { Description = Commands.Start_Progress_Geometry_Name, Progress = objectProgress };
            _progessReporter.ReportProgress(objectProgressInfo);
        }
    }
}
