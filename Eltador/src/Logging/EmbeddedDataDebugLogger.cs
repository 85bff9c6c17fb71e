/*
 * Logs the embedded data stored in each document, first for documents already open and then for
 * each newly opened one, and after that logs each add, modify and remove reported by the data
 * store.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Logging;

public class EmbeddedDataDebugLogger
{
  /// <summary>
  /// Applies only to the dump of existing data; added and modified data further down is logged in
  /// full.
  /// </summary>
  private const int MaxDataLengthWhenOpeningDocument = 500;

  public EmbeddedDataDebugLogger(ICadEmbeddedDataObjects embeddedDataObjects, ILogger logger, ICadDocuments documents)
  {
    void LogExistingStorage(ICadDocument document)
    {
      foreach (DataObject existingDataObject in embeddedDataObjects.GetAllStoredData(document))
      {
        string dataSummary = existingDataObject.Data;
        if (dataSummary.Length > MaxDataLengthWhenOpeningDocument)
        {
          // Keeps 497 characters and appends "...", so an 800-character value is logged as exactly
          // 500 characters.
          dataSummary = dataSummary[..(MaxDataLengthWhenOpeningDocument - 3)] + "...";
        }

        logger.LogDebug(
          $"Data exists: {document.Name}/{existingDataObject.Identifier.Id}/{existingDataObject.Identifier.Scope}:{Environment.NewLine}{dataSummary}");
      }
    }

    foreach (ICadDocument doc in documents.GetAllDocuments())
    {
      LogExistingStorage(doc);
    }

    documents.DocumentOpened += (_, args) => {
      LogExistingStorage(args.Document);
    };

    // One event may carry several added, modified and removed items; each is logged on its own
    // entry, in that order.
    embeddedDataObjects.DataObjectsModified += (_, args) => {
      foreach (DataObject created in args.Added)
      {
        logger.LogDebug(
          $"Data added: {args.Document.Name}/{created.Identifier.Id}/{created.Identifier.Scope}:{Environment.NewLine}{created.Data}");
      }

      foreach (DataObject modified in args.Modified)
      {
        logger.LogDebug(
          $"Data modified: {args.Document.Name}/{modified.Identifier.Id}/{modified.Identifier.Scope}:{Environment.NewLine}{modified.Data}");
      }

      foreach (DataObjectIdentifier deleted in args.Removed)
      {
        logger.LogDebug($"Data removed: {args.Document.Name}/{deleted.Id}/{deleted.Scope}");
      }
    };
  }
}
