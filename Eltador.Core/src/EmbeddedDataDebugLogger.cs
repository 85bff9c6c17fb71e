/*
 * Writes debug log lines about embedded data in CAD documents. It logs every stored entry of each
 * document that is open at construction or opened later, and each add, modify and remove reported
 * afterwards.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador
{
    public class EmbeddedDataDebugLogger
    {
        /// <summary>
        /// Length cap applied only to entries logged when a document is first seen; added and
        /// modified data are logged in full.
        /// </summary>
        private const int MaxDataLengthWhenOpeningDocument = 500;

        public EmbeddedDataDebugLogger(ICadEmbeddedDataObjects embeddedDataObjects, ILogger logger, ICadDocuments documents)
        {
            foreach (var document in documents.GetAllDocuments())
            {
                FormatDataString(document);
            }
            documents.DocumentOpened += (sender, args) => FormatDataString(args.Document);
            embeddedDataObjects.DataObjectsModified += (sender, args) =>
            {
                foreach (var added in args.Added)
                {
                    logger.LogDebug($"Data added: {args.Document.Name}/{added.Identifier.Id}/{added.Identifier.Scope}:{System.Environment.NewLine}{added.Data}");
                }
                foreach (var modified in args.Modified)
                {
                    logger.LogDebug($"Data modified: {args.Document.Name}/{modified.Identifier.Id}/{modified.Identifier.Scope}:{System.Environment.NewLine}{modified.Data}");
                }
                foreach (var removed in args.Removed)
                {
                    // Removals log only the document name, id and scope.
                    logger.LogDebug($"Data removed: {args.Document.Name}/{removed.Id}/{removed.Scope}");
                }
            };

            // Logs every stored entry of one document, shortening long data.
            void FormatDataString(ICadDocument document)
            {
                foreach (var entry in embeddedDataObjects.GetAllStoredData(document))
                {
                    var data = entry.Data;
                    // Longer data keeps its first 497 characters plus "...", so a 600-character
                    // entry logs as exactly 500.
                    if (data.Length > MaxDataLengthWhenOpeningDocument)
                    {
                        data = data.Substring(0, MaxDataLengthWhenOpeningDocument - 3) + "...";
                    }
                    logger.LogDebug($"Data exists: {document.Name}/{entry.Identifier.Id}/{entry.Identifier.Scope}:{System.Environment.NewLine}{data}");
                }
            }
        }
    }
}
