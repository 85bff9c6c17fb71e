using System;
using System.Threading.Tasks;
using Eltador.Async;
using Eltador.Revit.Plugin.RenderingSync.Message;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public partial class DocumentObserver
    {
        /// <summary>
        /// Runs the pending transaction after Revit has left the DocumentChanged callback (on the dispatcher's next
        /// API context); changes arriving before then join the same run. Each call hands the task of that run to
        /// <see cref="TransactionQueued"/>, so a caller can wait until its change has reached the viewport.
        /// </summary>
        private void TriggerTransactionExecution()
        {
            if (!_executeTriggered)
            {
                _executeTriggered = true;
                var completionSource = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
                _transactionFinishedCompletionSource = completionSource;
                _dispatcher.InvokeAsync(() =>
                {
                    _executeTriggered = false;
                    try
                    {
                        if (AreLiveUpdatesEnabled && _currentTransaction != null)
                        {
                            ExecuteLiveUpdate();
                        }
                        completionSource.SetResult(null);
                    }
                    catch (Exception exception)
                    {
                        completionSource.SetException(exception);
                        _logger.LogException(exception);
                    }
                }, DispatchSource.Internal).FireAndForget(exception => _logger.LogException(exception));
            }

            TransactionQueued?.Invoke(this, new TransactionQueuedEventArgs { TransactionTask = _transactionFinishedCompletionSource.Task });
        }

        /// <summary>
        /// Sends the rendered document's information again for the given reason: changed asset paths can change
        /// which texture files the materials use, so the materials are read again.
        /// </summary>
        public void SendDocumentInformation(DocumentMessageReason reason, ILogger logger)
        {
            logger.LogInformation($"Sending the document information again: {reason}");
            switch (reason)
            {
                case DocumentMessageReason.AssetPathsChanged:
                    ReloadMaterials();
                    break;
            }
        }
    }
}
