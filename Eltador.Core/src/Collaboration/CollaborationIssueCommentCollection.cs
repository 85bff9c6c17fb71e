using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Collaboration
{
    /// <summary>
    /// The comments of an issue, in the order they were written. Readers see a read-only,
    /// observable list; comments are only appended.
    /// </summary>
    public class CollaborationIssueCommentCollection
        : System.Collections.ObjectModel.ReadOnlyObservableCollection<CollaborationIssueComment>
    {
        public CollaborationIssueCommentCollection(IEnumerable<CollaborationIssueComment> comments)
            : base(new System.Collections.ObjectModel.ObservableCollection<CollaborationIssueComment>(
                comments ?? Enumerable.Empty<CollaborationIssueComment>()))
        {
        }

        public Task AppendAsync(CollaborationIssueComment comment)
        {
            Items.Add(comment);
            return Task.CompletedTask;
        }
    }
}
