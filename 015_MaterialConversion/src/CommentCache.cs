/*
 * Keeps an in-memory copy, per open document, of the registry's comment strings for one
 * FileFormat, keyed by object Guid. When viewEvents raises ViewChanged, the document's entries are
 * loaded from the registry; when it raises SceneChanged, they are dropped. Reads are served from
 * that copy. Updates and deletes write both the copy and the registry, then raise CommentChanged
 * through ChangeNotifier. Every read or write needs the document to have been loaded first.
 */
namespace MaterialConversion
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class CommentCache :
        ICommentStore
    {
        private readonly IFormatRegistry _registry;
        private readonly FileFormat _format;
        private readonly Logger _logger;

        public CommentCache(
            FileFormat format,
            IViewEvents viewEvents,
            IFormatRegistry registry,
            Logger logger)
        {
            this._format = format;
            this._registry = registry;
            this._logger = logger;
            // ViewChanged fills a document's entry and SceneChanged removes it, so these two
            // events decide which documents the other methods can reach.
            viewEvents.ViewChanged += this.OnOpenedDocument;
            viewEvents.SceneChanged += this.OnClosedDocument;
        }

        public event ChangeHandler2<CommentChange> CommentChanged;

        private void OnOpenedDocument(
            object sender,
            DocumentOpenedEventArgs e)
        {
            var entries = this._registry.EnumerateEntries(this._format);
            // ToDictionary maps Item1 to Item2 and throws ArgumentException on a repeated Guid;
            // the assignment replaces any earlier copy, so a second open reloads from the
            // registry.
            this._issues[e.Document] = entries.ToDictionary(x => x.Item1, x => x.Item2);
        }

        private void OnClosedDocument(
            object sender,
            DocumentClosedEventArgs e)
        {
            // TryRemove makes closing a document that was never loaded a no-op rather than an
            // error.
            var removed = this._issues.TryRemove(e.Document, out var _);
        }

        /// <summary>
        /// Outer map is keyed by document; each inner map holds the comment string per object Guid
        /// for this cache's format.
        /// </summary>
        private readonly ConcurrentDictionary<DocumentId, Dictionary<Guid, string>> _issues =
            new ConcurrentDictionary<DocumentId, Dictionary<Guid, string>>();

        /// <inheritdoc />
        public CommentInfo[] GetComments(DocumentId documentId)
        {
            // The indexer throws KeyNotFoundException when the document was never loaded; a loaded
            // document with no entries gives an empty array.
            return this._issues[documentId].Select(x => new CommentInfo(documentId, x.Key, x.Value)).ToArray();
        }

        /// <inheritdoc />
        public CommentInfo GetComment(CommentId commentId)
        {
            // An unloaded document throws KeyNotFoundException from the outer indexer, while a
            // loaded document lacking the id throws the ArgumentException below.
            if (!this._issues[commentId.Document].TryGetValue(commentId.Id, out var issue))
            {
                throw new ArgumentException("Object does not have an issue", nameof(commentId));
            }

            return new CommentInfo(commentId, issue);
        }

        public async Task UpdateCommentAsync(CommentInfo comment)
        {
            var document = comment.Id.Document;
            var objectId = comment.Id.Id;

            // change stays null when the id already holds the same data, so rewriting an unchanged
            // comment raises no event.
            CommentChange change = null;
            if (this._issues[document].TryGetValue(objectId, out var issue))
            {
                if (comment.Data != issue)
                {
                    // Existing id with different data puts the comment in the second array; a
                    // missing id puts it in the first array instead, below.
                    change = new CommentChange(
                            document,
                            new CommentInfo[0],
                            new[] { comment },
                            new CommentId[0]);
                }
            }
            else
            {
                change = new CommentChange(
                        document,
                        new[] { comment },
                        new CommentInfo[0],
                        new CommentId[0]);
            }
            // Cache and registry are written even when nothing changed, and before notifying, so
            // CommentChanged handlers see the new data.
            this._issues[document][objectId] = comment.Data;
            this._registry.SetEntry(objectId, this._format, comment.Data);
            if (change == null)
            {
                return;
            }

            await ChangeNotifier.InvokeAsync(this.CommentChanged, this, change, this._logger);
        }

        public async Task DeleteCommentAsync(CommentId commentId)
        {
            var document = commentId.Document;
            var objectId = commentId.Id;
            if (!this._issues[document].TryGetValue(objectId, out var data))
            {
                throw new ArgumentException("Object does not have an issue", nameof(commentId));
            }

            // Removal follows the existence check, so deleting the same id twice throws on the
            // second call.
            this._issues[document].Remove(objectId);

            this._registry.RemoveEntry(commentId.Id, this._format);

            // Deletes fill only the third array, carrying the id alone since the data is gone.
            var change = new CommentChange(
                                      document,
                                      new CommentInfo[0],
                                      new CommentInfo[0],
                                      new[] { commentId });
            await ChangeNotifier.InvokeAsync(this.CommentChanged, this, change, this._logger);
        }
    }
}
