/*
 * Event data naming the CAD document a world transfer concerns and whether the transfer was a full
 * update.
 */
using Eltador.Cad.Documents;
using System;

namespace Eltador.WorldTransfer
{
    public class WorldTransferEventArgs : EventArgs
    {
        public ICadDocument Document { get; }
        public bool IsFullUpdate { get; }

        public WorldTransferEventArgs(ICadDocument document, bool isNewModel)
        {
            Document = document;
            // The constructor's isNewModel argument is stored as IsFullUpdate.
            IsFullUpdate = isNewModel;
        }
    }
}
