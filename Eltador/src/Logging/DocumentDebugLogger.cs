/*
 * Logs every document already open at construction, then subscribes to the document events and
 * writes each open, close, activation, rename and access change at debug level. No handler is ever
 * removed, so the logger stays attached for as long as the event source lives.
 */
using Eltador.Cad.Documents;

namespace Eltador.Logging;

public class DocumentDebugLogger
{
  public DocumentDebugLogger(ICadDocuments documents, ILogger logger)
  {
    foreach (ICadDocument doc in documents.GetAllDocuments())
    {
      logger.LogDebug("Document is open: " + doc.Name + (doc.IsAccessible ? "" : " (inaccessible)"));
    }

    documents.DocumentOpened += (_, args) => {
      logger.LogDebug("Document opened: " + args.Document.Name + (args.Document.IsAccessible ? "" : " (inaccessible)"));
    };

    documents.DocumentClosed += (_, args) => {
      logger.LogDebug("Document closed: " + args.Document.Name);
    };

    documents.ActiveDocumentChanged += (_, args) => {
      if (args.ActiveDocument is not null)
      {
        logger.LogDebug("Document activated: " + args.ActiveDocument.Name);
      }
      else
      {
        logger.LogDebug("Document no longer active");
      }
    };

    documents.DocumentRenamed += (_, args) => {
      logger.LogDebug("Document renamed: " + args.Document.Name);
    };

    documents.DocumentAccessChanged += (_, args) => {
      // Each document is prefixed with "+" if accessible and "-" if not, so two documents A and B
      // give "Document access changed: +A / -B".
      IEnumerable<string> modifiedDocuments = args.Documents.Select(document => FormatIsAccessible(document) + document.Name);

      logger.LogDebug("Document access changed: " + string.Join(" / ", modifiedDocuments));
    };
  }

  private static string FormatIsAccessible(ICadDocument document) => document.IsAccessible ? "+" : "-";
}
