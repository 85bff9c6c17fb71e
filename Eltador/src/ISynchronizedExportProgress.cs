/*
 * Disposable receiver of progress reports, returned when an export starts.
 */
using Eltador.Cad;

using System;

namespace Eltador
{
    public interface ISynchronizedExportProgress : IDisposable
    {
        void ReportProgress(ProgressInfo progress);
    }
}
