/*
 * Event data holding the exported world before and after an update, so a handler can work out what
 * changed between them.
 */
using System;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public class ExportedWorldDiffUpdateEventArgs : EventArgs
    {
        public ExportedWorldDiffUpdateEventArgs(ExportedWorld oldExportedWorld, ExportedWorld newExportedWorld)
        {
            OldExportedWorld = oldExportedWorld;
            NewExportedWorld = newExportedWorld;
        }

        public ExportedWorld OldExportedWorld { get; }

        public ExportedWorld NewExportedWorld { get; }
    }
}
