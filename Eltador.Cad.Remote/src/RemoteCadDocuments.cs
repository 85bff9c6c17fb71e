/*
 * Mirrors a remote set of open CAD documents as a local proxy that events keep up to date.
 * Configure registers the type with the remote logic. A factory sends the active document and the
 * full document list when the proxy is created. Each of five events carries its arguments across
 * and then updates the proxy's cached state. Writer and reader lambdas read the stream by
 * position, so each message's fields must stay in the same order on both sides.
 */
using Eltador.Cad.Documents;
using Eltador.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using static Eltador.Remote.RemoteLogicConfiguratorExtensions;
using static Eltador.Remote.RemoteLogicConfiguratorExtensions.RemoteLogicConfigurator<Eltador.Cad.Documents.ICadDocuments, Eltador.Cad.Remote.RemoteCadDocuments>;

namespace Eltador.Cad.Remote;

public class RemoteCadDocuments : RemoteProxy<ICadDocuments>, ICadDocuments
{
   /// <summary>
   /// Set from the factory's initial snapshot and then replaced by each ActiveDocumentChanged
   /// message; no other code here writes it.
   /// </summary>
   public ICadDocument ActiveDocument { get; private set; }

   /// <summary>
   /// Cached list seeded by the factory and edited in place. DocumentOpened appends the document,
   /// and DocumentClosed sets IsClosed on it and then removes it. GetAllDocuments copies the list
   /// into a new array, so callers do not see later changes.
   /// </summary>
   private List<ICadDocument> Documents { get; init; }

   public ICadDocument[] GetAllDocuments() => Documents.ToArray();

   public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

   public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

   public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

   public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;

   public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

   public static void Configure(IRemoteLogicConfigurator logic)
   {
      // Each Event call takes, in order: subscribe, unsubscribe, get the current delegate, write
      // args on the sending side, read args on the receiving side, and a final step that applies
      // the message to the proxy. The apply steps cast documents to RemoteCadDocument, which
      // throws if a reference resolves to another type.
      logic.DefineType<ICadDocuments, RemoteCadDocuments>()
         .Factory(MethodIds.Cad_Documents_Initialize,
            (response, target) =>
            {
               // The active document is written before the list, and the reader below must consume
               // them in the same order.
               response.WriteReference(target.ActiveDocument);
               response.WriteReferences(target.GetAllDocuments());
            },
            async response =>
            {
               ICadDocument activeDocument = await response.ReadReferenceAsync<ICadDocument>();
               ICadDocument[] allDocuments = await response.ReadReferencesAsync<ICadDocument>();
               return new RemoteCadDocuments { Documents = allDocuments.ToList(), ActiveDocument = activeDocument };
            })
         .Event<ActiveDocumentChangedEventArgs>(MethodIds.Cad_Documents_ActiveDocumentChanged,
            (t, h) => t.ActiveDocumentChanged += h,
            (t, h) => t.ActiveDocumentChanged -= h,
            t => t.ActiveDocumentChanged,
            (r, e) => r.WriteReference(e.ActiveDocument),
            async r => new ActiveDocumentChangedEventArgs { ActiveDocument = await r.ReadReferenceAsync<ICadDocument>() },
            (r, t, e) => { t.ActiveDocument = e.ActiveDocument; })
         .Event<DocumentOpenedEventArgs>(MethodIds.Cad_Documents_DocumentOpened,
            (t, h) => t.DocumentOpened += h,
            (t, h) => t.DocumentOpened -= h,
            t => t.DocumentOpened,
            (r, e) => r.WriteReference(e.Document),
            async r => new DocumentOpenedEventArgs { Document = await r.ReadReferenceAsync<ICadDocument>() },
            (r, t, e) => { t.Documents.Add(e.Document); })
         .Event<DocumentClosedEventArgs>(MethodIds.Cad_Documents_DocumentClosed,
            (t, h) => t.DocumentClosed += h,
            (t, h) => t.DocumentClosed -= h,
            t => t.DocumentClosed,
            (r, e) => r.WriteReference(e.Document),
            async r => new DocumentClosedEventArgs { Document = await r.ReadReferenceAsync<ICadDocument>() },
            (r, t, e) => { ((RemoteCadDocument)e.Document).IsClosed = true; t.Documents.Remove(e.Document); })
         .Event<DocumentRenamedEventArgs>(MethodIds.Cad_Documents_DocumentRenamed,
            (t, h) => t.DocumentRenamed += h,
            (t, h) => t.DocumentRenamed -= h,
            t => t.DocumentRenamed,
            (r, e) =>
            {
               r.WriteReference(e.Document);
               // A null name or path is sent as an empty string, so the proxy ends up with an
               // empty string rather than null.
               r.Write(e.Document.Name ?? string.Empty);
               r.Write(e.Document.Filepath ?? string.Empty);
            },
            async r => new DocumentRenamedEventArgs { Document = await r.ReadReferenceAsync<ICadDocument>() },
            (r, _, e) =>
            {
               // These two reads come after the reference already consumed by the args reader, and
               // they must match the order written above: name, then path.
               string name = r.ReadString();
               string filepath = r.ReadString();
               ((RemoteCadDocument)e.Document).Name = name;
               ((RemoteCadDocument)e.Document).Filepath = filepath;
            })
         .Event<DocumentAccessChangedEventArgs>(MethodIds.Cad_Documents_DocumentAccessChanged,
            (t, h) => t.DocumentAccessChanged += h,
            (t, h) => t.DocumentAccessChanged -= h,
            t => t.DocumentAccessChanged,
            (r, e) =>
            {
               // Sent as two parallel arrays: the references, then one IsAccessible flag per
               // document at the same index. The apply step walks e.Documents by index, so both
               // arrays must have the same length and order. For example, documents [A, B] with
               // flags [true, false] leave A accessible and B not.
               r.WriteReferences(e.Documents);
               r.WriteBlittable(e.Documents.Select(x => x.IsAccessible).ToArray());
            },
            async r => new DocumentAccessChangedEventArgs { Documents = await r.ReadReferencesAsync<ICadDocument>() },
            (r, _, e) => { bool[] accessible = r.ReadBlittable<bool>(); for (int i = 0; i < e.Documents.Length; ++i) { ((RemoteCadDocument)e.Documents[i]).IsAccessible = accessible[i]; } });

      RemoteCadDocument.Configure(logic);
   }
}
