using System.Runtime.Serialization;
using Eltador.ClickTracking;
using Eltador.Collaboration;

namespace Eltador.Gui.ClickTracking
{
	/// <summary>
	/// The collaboration mode was entered; <see cref="IssuesSource"/> is where its issues come from.
	/// </summary>
	[DataContract]
	public class EnterCollaborationModeCommandExecutedUserAction : UserAction
	{
		[DataMember]
		public CollaborationIssuesSource IssuesSource { get; private set; }

		public EnterCollaborationModeCommandExecutedUserAction(CollaborationIssuesSource issuesSource)
		{
			IssuesSource = issuesSource;
		}

		public override UserActionType ActionType => UserActionType.CollaborationMode;
	}
}
