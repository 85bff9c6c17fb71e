using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eltador.Collaboration
{
    /// <summary>
    /// The issues of a document as stored in its embedded data, with the highest id given out so
    /// far and the states the issues may take.
    /// </summary>
    public class EmbeddedIssuesData : ICollaborationSnapshotData
    {
        public EmbeddedIssuesData(IEnumerable<ICollaborationIssue> issues, int maxId, IEnumerable<CollaborationIssueState> states)
        {
            Issues = new ObservableCollection<ICollaborationIssue>(issues ?? Enumerable.Empty<ICollaborationIssue>());
            MaxId = maxId;
            States = (states ?? CollaborationIssueState.EltadorStates).ToList();
        }

        /// <summary>
        /// The highest id is taken from the given issues; no issues gives 0.
        /// </summary>
        public EmbeddedIssuesData(ObservableCollection<ICollaborationIssue> issues, IEnumerable<CollaborationIssueState> states)
            : this(issues, issues?.Select(i => i.Id).DefaultIfEmpty(0).Max() ?? 0, states)
        {
        }

        public ObservableCollection<ICollaborationIssue> Issues { get; }

        public int MaxId { get; }

        public IReadOnlyCollection<CollaborationIssueState> States { get; }
    }
}
