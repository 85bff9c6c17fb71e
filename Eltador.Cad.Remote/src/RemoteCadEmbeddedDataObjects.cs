/*
 * Keeps, on the proxy side, a copy of each open document's embedded data objects (identifier to
 * string data), so that GetAllStoredData and GetStoredData answer from the copy without a call.
 * BindToDocumentsAsync fills the copy through the InitializeDocument call, whose handler returns
 * the target's GetAllStoredData. It also drops a document's entry when the document closes.
 * ExecuteOperationsAsync only forwards operations. The cache changes only through the
 * DataObjectsModified lambda that Configure registers, which applies added, modified and removed
 * entries. BindToDocumentsAsync must run before the Get methods, or every document reads as
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadEmbeddedDataObjects : RemoteProxy<ICadEmbeddedDataObjects>, ICadEmbeddedDataObjects
    {
        public DataObject[] GetAllStoredData(ICadDocument document)
        {
            // A missing entry means the document was never initialized or was already removed on
            // close, and both cases are reported as closed.
            if (!_cachedData.TryGetValue(document, out var documentData))
            {
                throw new DocumentClosedException(document);
            }

            // A new DataObject is built for each cached entry, in the dictionary's enumeration
            // order, and an empty cache gives an empty array.
            return documentData.Select(x => new DataObject(x.Key, x.Value)).ToArray();
        }

        public DataObject? GetStoredData(ICadDocument document, DataObjectIdentifier identifier)
        {
            if (!_cachedData.TryGetValue(document, out var documentData))
            {
                throw new DocumentClosedException(document);
            }

            // A document that is known but has no such identifier gives null rather than an
            // exception.
            return documentData.TryGetValue(identifier, out var data) ? new DataObject(identifier, data) : null;
        }

        public async Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_EmbeddedDataObjects_ExecuteOperations);

            // The document reference and then the operations are written, and
            // OnExecuteOperationsAsync reads them back in that same order.
            call.Request.WriteReference(document);
            call.Request.Write(operations);

            // The local cache is not touched here; it is updated when the resulting
            // DataObjectsModified event passes through the lambda registered in Configure.
            await call.CallAsync();
        }

        /// <summary>
        /// Handler side of ExecuteOperations: it writes nothing to the response, so the caller only
        /// awaits completion.
        /// </summary>
        private static async Task OnExecuteOperationsAsync(ICadEmbeddedDataObjects target, RemoteBinaryReader request, RemoteBinaryWriter _)
        {
            var document = await request.ReadReferenceAsync<ICadDocument>().ConfigureAwait(false);
            var operations = request.ReadEmbeddedDataOperations();

            await target.ExecuteOperationsAsync(document, operations);
        }

        public event EventHandler<DataObjectsModifiedEventArgs>? DataObjectsModified;

        public async Task BindToDocumentsAsync(ICadDocuments documents)
        {
            // The initialization task is handed to the event args through AddAwaitedTask instead
            // of being awaited in the handler.
            documents.DocumentOpened += (_, args) => args.AddAwaitedTask(InitializeDocumentAsync(args.Document));
            documents.DocumentClosed += (_, args) => UninitializeDocument(args.Document);

            // The handlers are attached before existing documents are enumerated.
            // InitializeDocumentAsync assigns through the indexer, so initializing a document
            // twice overwrites its entry instead of throwing.
            foreach (var document in documents.GetAllDocuments())
            {
                await InitializeDocumentAsync(document);
            }
        }

        /// <summary>
        /// Replaces the document's cache entry with the full data set returned by the remote
        /// InitializeDocument call.
        /// </summary>
        private async Task InitializeDocumentAsync(ICadDocument document)
        {
            try
            {
                using var call = InitializeMethodCall(MethodIds.Cad_EmbeddedDataObjects_InitializeDocument);

                call.Request.WriteReference(document);

                var response = await call.CallAsync().ConfigureAwait(false);

                var data = response.ReadDataObjects();

                // ToDictionary throws if the response holds the same identifier twice.
                _cachedData[document] = data.ToDictionary(x => x.Identifier, x => x.Data);
            }
            catch (DocumentClosedException)
            {
                // A document that closed before its data arrived still gets an empty entry, so
                // reads return an empty array or null instead of throwing.
                _cachedData[document] = new();
            }
        }

        private void UninitializeDocument(ICadDocument document)
        {
            // Removing a document that has no entry is a no-op.
            _ = _cachedData.Remove(document);
        }

        /// <summary>
        /// Handler side of InitializeDocument: it answers with every stored data object of the
        /// referenced document, which becomes the caller's cache.
        /// </summary>
        private static async Task OnInitializeDocumentAsync(ICadEmbeddedDataObjects target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var document = await request.ReadReferenceAsync<ICadDocument>().ConfigureAwait(false);

            var data = target.GetAllStoredData(document);

            response.Write(data);
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            // Factory takes no arguments here, so no construction payload is exchanged for this
            // type.
            logic.DefineType<ICadEmbeddedDataObjects, RemoteCadEmbeddedDataObjects>()
                 .Factory()
                 .Method(MethodIds.Cad_EmbeddedDataObjects_InitializeDocument, OnInitializeDocumentAsync)
                 .Method(MethodIds.Cad_EmbeddedDataObjects_ExecuteOperations, OnExecuteOperationsAsync)
                 .Event<DataObjectsModifiedEventArgs>(MethodIds.Cad_EmbeddedDataObjects_DataObjectsModified,
                                                      (target, handler) => target.DataObjectsModified += handler,
                                                      (target, handler) => target.DataObjectsModified -= handler,
                                                      target => target.DataObjectsModified,
                                                      (request, args) =>
                                                      {
                                                          // The writer's order is document, added, modified,
                                                          // then removed, and the reader lambda below must
                                                          // keep the same order.
                                                          request.WriteReference(args.Document);
                                                          request.Write(args.Added);
                                                          request.Write(args.Modified);

                                                          // Removed identifiers go out as a count followed by
                                                          // each identifier; for two removals that is the int
                                                          // 2 followed by two identifiers.
                                                          request.Write(args.Removed.Length);
                                                          foreach (var removed in args.Removed)
                                                          {
                                                              request.Write(removed);
                                                          }
                                                      },
                                                      async request =>
                                                      {
                                                          var document = await request.ReadReferenceAsync<ICadDocument>().ConfigureAwait(false);
                                                          var added = request.ReadDataObjects();
                                                          var modified = request.ReadDataObjects();
                                                          var removedCount = request.ReadInt32();
                                                          // The array is sized from the received count, and a
                                                          // count of zero gives an empty array.
                                                          var removed = new DataObjectIdentifier[removedCount];
                                                          for (var i = 0; i < removedCount; ++i)
                                                          {
                                                              removed[i] = request.ReadDataObjectIdentifier();
                                                          }

                                                          return new DataObjectsModifiedEventArgs(document, added, modified, removed);
                                                      },
                                                      (request, target, args) =>
                                                      {
                                                          // Keep local cache in sync with document
                                                          var document = args.Document;
                                                          // The indexer requires the document to be in the
                                                          // cache already; an unknown document throws
                                                          // KeyNotFoundException.
                                                          var documentCache = target._cachedData[document];

                                                          foreach (var added in args.Added)
                                                          {
                                                              // Add throws if the identifier is already cached.
                                                              documentCache.Add(added.Identifier, added.Data);
                                                          }

                                                          foreach (var modified in args.Modified)
                                                          {
                                                              // The indexer inserts the entry when the identifier
                                                              // is not cached yet.
                                                              documentCache[modified.Identifier] = modified.Data;
                                                          }

                                                          foreach (var removed in args.Removed)
                                                          {
                                                              // Identifiers that are not cached are ignored.
                                                              _ = documentCache.Remove(removed);
                                                          }
                                                      });
        }

        // Document -> Data Object (Identifier -> Data)
        private readonly Dictionary<ICadDocument, Dictionary<DataObjectIdentifier, string>> _cachedData = new();
    }
}
