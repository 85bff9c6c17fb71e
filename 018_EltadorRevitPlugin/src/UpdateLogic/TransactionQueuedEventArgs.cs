using System;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.UpdateLogic
{
    /// <summary>
    /// Event args indicating that the Revit transaction is queued for execution
    /// </summary>
    public class TransactionQueuedEventArgs : EventArgs
    {
        /// <summary>
        /// Task of the queued transaction
        /// </summary>
        public Task TransactionTask { get; init; }
    }
}
