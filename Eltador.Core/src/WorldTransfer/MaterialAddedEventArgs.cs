/*
 * Event data that pairs a material's export id with the integer id Eltador assigned to it.
 */
using System;
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldTransfer
{
    public class MaterialAddedEventArgs : EventArgs
    {
        public MaterialAddedEventArgs(ExportId exportId, int eltadorId)
        {
            ExportId = exportId;
            EltadorId = eltadorId;
        }

        public ExportId ExportId { get; }
        public int EltadorId { get; }
    }
}
