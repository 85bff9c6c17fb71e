using Eltador.Collections;
using System;
using System.Collections.ObjectModel;

namespace Eltador.Collaboration.BimTrack
{
	/// <summary>
	/// Defines a collaboration issue stored in BIM Track.
	/// </summary>
	public interface IBimTrackIssue : IArchivableCollaborationIssue
	{
		/// <summary>
		/// BIM Track fields of the issue; the collections are observable so bound views update in
		/// place.
		/// </summary>
		BimTrackCustomAttributeCollection CustomAttributes { get; }

		ObservableCollection<BimTrackDiscipline> Disciplines { get; }

		ObservableCollection<CollaborationUser> UsersToNotify { get; }

		ObservableCollection<BimTrackTeam> Confidentiality { get; }

		/// <summary>
		/// Read-only collection: viewports change only through AddViewport, InsertViewport and
		/// RemoveViewport.
		/// </summary>
		IReadOnlyObservableCollection<BimTrackViewport> Viewports { get; }

		/// <summary>
		/// Numeric BIM Track identifier, separate from the Id and ExternalGuid of
		/// ICollaborationIssue.
		/// </summary>
		int BimTrackId { get; }

		string Group { get; set; }

		/// <summary>
		/// Hides the string Author of ICollaborationIssue with a user object; callers typed as the
		/// base interface still see the string.
		/// </summary>
		new CollaborationUser Author { get; }

		CollaborationUser AssignedTo { get; set; }

		DateTimeOffset? DueDate { get; set; }

		BimTrackIssuePhase Phase { get; set; }

		BimTrackIssueZone Zone { get; set; }

		BimTrackIssueType Type { get; set; }

		BimTrackIssuePriority Priority { get; set; }

		/// <summary>
		/// Restricts issue visibility, presumably together with Confidentiality teams.
		/// </summary>
		bool IsRestricted { get; set; }

		/// <summary>
		/// Adds a viewport, optionally based on the given template.
		/// </summary>
		BimTrackViewport AddViewport(BimTrackViewport template = null);

		/// <summary>
		/// Inserts a viewport at the given index, optionally based on the given template.
		/// </summary>
		BimTrackViewport InsertViewport(int index, BimTrackViewport template = null);

		/// <summary>
		/// Removes the given viewport, returning whether the removal was successful.
		/// </summary>
		bool RemoveViewport(BimTrackViewport viewport);
	}
}
