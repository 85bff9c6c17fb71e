using System.Runtime.Serialization;
using Eltador.ClickTracking;

namespace Eltador.Gui.ClickTracking
{
	/// <summary>
	/// A collaboration issue was created; <see cref="SourceGuiMode"/> is the GUI mode whose context
	/// menu created it, or null for a creation in the collaboration panel.
	/// </summary>
	[DataContract]
	public class CollaborationIssueCreatedUserAction : UserAction
	{
		[DataMember]
		public GuiMode? SourceGuiMode { get; private set; }

		public CollaborationIssueCreatedUserAction()
		{
		}

		public CollaborationIssueCreatedUserAction(GuiMode sourceGuiMode)
		{
			SourceGuiMode = sourceGuiMode;
		}

		public override UserActionType ActionType => UserActionType.CollaborationIssueCreated;
	}
}
