/*
 * Takes a screenshot and stores it against the CAD document and view that were current when the
 * request arrived. The constructor subscribes to the stored renderings' request event and hands
 * back a task for the raiser to await. That task shows a cancellable progress dialog, writes the
 * screenshot to a temporary file, and stores it. It queues the temp file for deletion even if
 * storing fails, and marks the command executed only after a successful store. On every exit path
 * the dialog is completed and the cancellation source is disposed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Commands;
using Eltador.FileSystem;
using Eltador.Gui;
using Eltador.Localization;
using Eltador.RendererApi;
using Eltador.Screenshot;

namespace Eltador.Proxy.Plugin
{
    using Commands = Eltador.Localization.Commands;

    public class TakeScreenshotIntoDocumentCommand : CommandObserver
    {
        private readonly ICadStoredRenderings _storedRenderings;
        private readonly IDeletionQueue _deletionQueue;
        private readonly Func<IProgressInfo> _progressInfoFactory;
        private readonly IInteractionProvider _interactionProvider;
        private readonly ScreenshotExecutor _screenshotExecutor;
        private readonly ViewportContextProvider _viewportContextProvider;
        private readonly ICadDocuments _documents;

        public TakeScreenshotIntoDocumentCommand(ICadStoredRenderings storedRenderings,
            IDeletionQueue deletionQueue,
            Func<IProgressInfo> progressInfoFactory,
            IInteractionProvider interactionProvider,
            ScreenshotExecutor screenshotExecutor,
            ViewportContextProvider viewportContextProvider,
            ICadDocuments documents)
        {
            _storedRenderings = storedRenderings;
            _deletionQueue = deletionQueue;
            _progressInfoFactory = progressInfoFactory;
            _interactionProvider = interactionProvider;
            _screenshotExecutor = screenshotExecutor;
            _viewportContextProvider = viewportContextProvider;
            _documents = documents;

            storedRenderings.TakeScreenshotRequested += (sender, args) => args.AddAwaitedTask(OnTakeScreenshotRequestedAsync());
        }

        private async Task OnTakeScreenshotRequestedAsync()
        {
            IProgressInfo progressInfo = _progressInfoFactory();
            var cts = new CancellationTokenSource();
            try
            {
                // Document and view name are read once, up front, so a context change during the
                // asynchronous capture does not change where the screenshot is stored.
                ICadDocument document = _viewportContextProvider.Context.Document;
                var viewName = _viewportContextProvider.Context.View.Name;

                // True when any other document is open. With documents A and B open and A current,
                // the title is the multi-document format filled with A's name; with only A open,
                // the single-document title is used.
                var moreThanOneDocument = _documents.GetAllDocuments().Any(x => x != document);
                var progressTitle = moreThanOneDocument
                    ? string.Format(Commands.TakeScreenshot_Progress_MultiDocument_Title, document.Name)
                    : Commands.TakeScreenshot_Progress_SingleDocument_Title;
                progressInfo.SetProgress(0, progressTitle);
                // Handing the source to the dialog lets its cancel action cancel the token passed
                // to the screenshot executor.
                progressInfo.SetCancellationTokenSource(cts);
                _interactionProvider.ShowProgress(progressInfo);
                // If the capture throws or is cancelled, nothing is stored or queued for deletion,
                // and OnCommandExecuted is skipped.
                var savedFile = await _screenshotExecutor.TakeScreenshotToTempFileAsync(Progress, cts.Token);
                try
                {
                    await _storedRenderings.StoreScreenshotAsync(document, viewName, savedFile);
                }
                finally
                {
                    _deletionQueue.AddFileDeletion(savedFile);
                }

                OnCommandExecuted();

                // ReSharper disable once ImplicitlyCapturedClosure
                void Progress(float progress)
                {
                    // The executor reports fractions, which are scaled and truncated: for example,
                    // 0.427 becomes 42, and the title stays the same.
                    progressInfo.SetProgress((int) (progress * 100), progressTitle);
                }
            }
            finally
            {
                progressInfo.Complete();
                cts.Dispose();
            }
        }
    }
}
