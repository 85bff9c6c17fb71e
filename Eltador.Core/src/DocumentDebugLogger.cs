/*
 * Writes debug log lines about CAD documents. It logs once for each document open at construction,
 * then for every open, close, activation, rename and access change the documents object reports.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using System.Linq;

namespace Eltador
{
    public class DocumentDebugLogger
    {
        public DocumentDebugLogger(ICadDocuments documents, ILogger logger)
        {
            foreach (var document in documents.GetAllDocuments())
            {
                // Inaccessible documents get an " (inaccessible)" suffix; accessible ones get
                // none.
                logger.LogDebug($"Document is open: {document.Name}{(document.IsAccessible ? "" : " (inaccessible)")}");
            }
            documents.DocumentOpened += (sender, args)
                 => logger.LogDebug($"Document opened: {args.Document.Name}{(args.Document.IsAccessible ? "" : " (inaccessible)")}");
            documents.DocumentClosed += (sender, args) =>
                logger.LogDebug($"Document closed: {args.Document.Name}");
            documents.ActiveDocumentChanged += (sender, args) =>
            {
                // A null active document means that no document is active anymore.
                if (args.ActiveDocument != null)
                {
                    logger.LogDebug($"Document activated: {args.ActiveDocument.Name}");
                }
                else
                {
                    logger.LogDebug("Document no longer active");
                }
            };
            documents.DocumentRenamed += (sender, args) =>
                logger.LogDebug($"Document renamed: {args.Document.Name}");
            documents.DocumentAccessChanged += (sender, args) =>
            {
                // Each document is prefixed with + if accessible or - if not. Example: accessible
                // A and inaccessible B log "+A / -B".
                var names = args.Documents.Select(document => FormatIsAccessible(document) + document.Name);
                logger.LogDebug($"Document access changed: {string.Join(" / ", names)}");
            };
        }

        private static string FormatIsAccessible(ICadDocument document)
        {
            if (!document.IsAccessible)
            {
                return "-";
            }
            return "+";
        }
    }
}
