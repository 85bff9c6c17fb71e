/*
 * Hands event handlers the Task of a queued transaction.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class TransactionQueuedEventArgs : EventArgs
	{
		public Task TransactionTask { get; init; }
	}
}
