using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador
{
    /// <summary>
    /// Logs the views of the documents already open at construction, then follows later view
    /// events. The handlers are never removed.
    /// </summary>
    public class ViewDebugLogger
    {
        public ViewDebugLogger(ICadViews views, ICadDocuments documents, ILogger logger)
        {
            foreach (var document in documents.GetAllDocuments())
            {
                foreach (var view in views.GetAllViewsAsync(document).GetAwaiter().GetResult())
                {
                    logger.LogDebug($"View exists: {view.Document.Name}/{view.Name}");
                }
            }

            views.ViewAdded += (sender, args) =>
                logger.LogDebug($"View added: {args.View.Document.Name}/{args.View.Name}");
            views.ViewRemoved += (sender, args) =>
                logger.LogDebug($"View removed: {args.View.Document.Name}/{args.View.Name}");
            // The old name is appended only when it differs from the current one.
            views.ViewChanged += (sender, args) =>
                logger.LogDebug($"View changed: {args.View.Document.Name}/{args.View.Name}"
                                + (args.OldName == args.View.Name ? "" : $" (previously: {args.OldName})"));
        }
    }
}
