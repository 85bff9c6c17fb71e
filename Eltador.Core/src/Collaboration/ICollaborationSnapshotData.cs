using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Eltador.Collaboration
{
	/// <summary>
	/// Represents a snapshot of collaboration issue data.
	/// </summary>
	public interface ICollaborationSnapshotData
	{
		/// <summary>
		/// Gets a collection containing all collaboration issues known in this snapshot.
		/// </summary>
		ObservableCollection<ICollaborationIssue> Issues { get; }

		/// <summary>
		/// Gets a collection of possible states.
		/// </summary>
		IReadOnlyCollection<CollaborationIssueState> States { get; }
	}
}
