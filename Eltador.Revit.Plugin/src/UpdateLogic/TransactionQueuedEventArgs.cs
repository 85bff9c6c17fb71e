/*
 * Event data that carries the task of a queued transaction, which may be null.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.UpdateLogic;

public class TransactionQueuedEventArgs : EventArgs
{
    public Task? TransactionTask { get; init; }
}
