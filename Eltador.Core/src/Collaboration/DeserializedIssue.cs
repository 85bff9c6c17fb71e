/*
 * Rebuilds an issue from JSON, taking LastModified as read and wrapping the comments in a new
 * collection, then drops its change notifications until the caller marks it finished.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Eltador.Collaboration
{
    /// <summary>
    /// An issue rebuilt from JSON that raises no property change events until
    /// MarkAsFullyConstructed is called.
    /// </summary>
    internal class DeserializedIssue : CollaborationIssue
    {
        private bool _fullyConstructed;

        [JsonConstructor]
        public DeserializedIssue(int id, Guid externalGuid, string author, DateTimeOffset creationDate, DateTimeOffset lastModified,
            IEnumerable<CollaborationIssueComment> comments = null) : base(id, externalGuid, author, creationDate, new CollaborationIssueCommentCollection(comments))
        {
            // Assigned while _fullyConstructed is still false, so any notification this triggers
            // is dropped.
            LastModified = lastModified;
        }

        public void MarkAsFullyConstructed()
        {
            _fullyConstructed = true;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Notifications before the flag is set are discarded, not queued, so they are never
            // replayed.
            if(_fullyConstructed)
            {
                base.OnPropertyChanged(propertyName);
            }
        }
    }
}
