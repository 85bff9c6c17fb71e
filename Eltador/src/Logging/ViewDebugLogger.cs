/*
 * Attaches debug-logging handlers to view events on ICadViews, logging changes, additions and
 * removals. When a document opens, it also logs one line per view that document already has. Each
 * call adds another set of handlers, and none are removed here. Every message names the view as
 * document name, then a slash, then view name.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Logging;

using System.Threading.Tasks;

namespace Eltador.Logging
{
    public class ViewDebugLogger
    {
        public void addViewDebugLoggingHandlers(ILogger logger, ICadViews views)
        {
            views.ChangedAsync += (sender, args) => LoggerExtensionMethods.LogDebug(logger,
                @"View changed: "
                + args.View.Document.Name
                + "/"
                + args.View.Name
                + (args.OldName == args.View.Name ? "" : $" (previously: {args.OldName})"));

            views.DocumentOpenedAsync += (sender, args) =>
            {
                // The listing is asynchronous, so its task is handed to the event args instead of
                // being awaited in this synchronous handler.
                args.AddAwaitedTask(logExistingViews(args.Document));
            };

            views.AddedAsync += (sender, args) => LoggerExtensionMethods.LogDebug(logger,
                @"View added: " + args.View.Document.Name + "/" + args.View.Name);

            views.RemovedAsync += (sender, args) => LoggerExtensionMethods.LogDebug(logger,
                @"View removed: " + args.View.Document.Name + "/" + args.View.Name);

            async Task logExistingViews(ICadDocument document)
            {
                foreach (var view in await views.GetAllViewsAsync(document))
                    LoggerExtensionMethods.LogDebug(logger,
                        @"View exists: " + view.Document.Name + "/" + view.Name);
            }
        }
    }
}
