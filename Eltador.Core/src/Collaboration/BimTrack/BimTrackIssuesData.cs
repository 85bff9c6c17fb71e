using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// Represents issues with all the filtering data from a BimTrack project instance.
	/// </summary>
	public class BimTrackIssuesData : ICollaborationSnapshotData
	{
		/// <summary>
		/// See <see cref="ICollaborationSnapshotData.FormatVersion"/>. 
		/// </summary>
		public int FormatVersion => 1; // remember to update this constant when changing the class

		/// <summary>
		/// See <see cref="ICollaborationData.AssignableUsers"/>. 
		/// </summary>
		public IReadOnlyList<CollaborationUser> AssignableUsers { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.AvailableUsersToNotify"/>. 
		/// </summary>
		public IReadOnlyList<CollaborationUser> AvailableUsersToNotify { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.Teams"/>. 
		/// </summary>
		public IReadOnlyCollection<BimTrackTeam> Teams { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.Disciplines"/>. 
		/// </summary>
		public IReadOnlyList<BimTrackDiscipline> Disciplines { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.Phases"/>. 
		/// </summary>
		public IReadOnlyList<BimTrackIssuePhase> Phases { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.Zones"/>. 
		/// </summary>
		public IReadOnlyList<BimTrackIssueZone> Zones { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.IssueTypes"/>. 
		/// </summary>
		public IReadOnlyList<BimTrackIssueType> IssueTypes { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.IssueGroups"/>. 
		/// </summary>
		public IReadOnlyList<string> IssueGroups { get; }

		/// <summary>
		/// See <see cref="ICollaborationData.Priorities"/>. 
		/// </summary>
		public IReadOnlyList<BimTrackIssuePriority> Priorities { get; }

		/// <summary>
		/// See <see cref="ICollaborationSnapshotData.Issues"/>. 
		/// </summary>
		public ObservableCollection<ICollaborationIssue> Issues { get; }

		private readonly IReadOnlyList<CollaborationIssueState> _states;

		/// <summary>
		/// See <see cref="ICollaborationData.States"/>. 
		/// </summary>
		public IReadOnlyCollection<CollaborationIssueState> States => _states ?? CollaborationIssueState.EltadorStates;

		/// <summary>
		/// Every sequence argument except issues is read once with ToArray, so later changes to a
		/// caller's list are not seen here. A null argument throws ArgumentNullException from LINQ
		/// before the object is built.
		/// </summary>
		public BimTrackIssuesData(ObservableCollection<ICollaborationIssue> issues, IEnumerable<BimTrackDiscipline> disciplines,
			IEnumerable<string> issueGroups, IEnumerable<BimTrackIssuePriority> priorities,
			IEnumerable<CollaborationIssueState> states, IEnumerable<CollaborationUser> users,
			IEnumerable<BimTrackIssueType> issueTypes, IEnumerable<BimTrackIssuePhase> phases,
			IEnumerable<BimTrackIssueZone> zones, IEnumerable<BimTrackTeam> teams)
		{
			Disciplines = disciplines.ToArray();
			IssueTypes = issueTypes.ToArray();
			IssueGroups = issueGroups.ToArray();
			Priorities = priorities.ToArray();
			// The issue collection is kept by reference, not copied. Issues that the caller adds
			// or removes show up in Issues, and change notifications reach both sides.
			Issues = issues;
			_states = states.ToArray();
			AssignableUsers = users.ToArray();
			// Users is enumerated twice, giving two separate arrays with the same contents.
			// Neither array is shared with the other, and a source that can only be read once
			// would leave the second list empty.
			AvailableUsersToNotify = users.ToArray();
			Phases = phases.ToArray();
			Zones = zones.ToArray();
			Teams = teams.ToArray();
		}
	}
}
