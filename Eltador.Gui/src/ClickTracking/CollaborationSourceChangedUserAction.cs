using System.Runtime.Serialization;
using Eltador.ClickTracking;
using Eltador.Collaboration;

namespace Eltador.Gui.ClickTracking
{
	/// <summary>
	/// The source of the collaboration issues was changed to <see cref="IssuesSource"/>.
	/// </summary>
	[DataContract]
	public class CollaborationSourceChangedUserAction : UserAction
	{
		[DataMember]
		public CollaborationIssuesSource IssuesSource { get; private set; }

		public CollaborationSourceChangedUserAction(CollaborationIssuesSource issuesSource)
		{
			IssuesSource = issuesSource;
		}

		public override UserActionType ActionType => UserActionType.CollaborationSourceChanged;
	}
}
