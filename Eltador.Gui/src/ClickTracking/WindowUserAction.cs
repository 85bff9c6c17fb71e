/*
 * Serializable record of one window interaction: the window path, the action and an optional
 * duration in seconds, reported as a window-type user action.
 */
using System;
using System.Runtime.Serialization;
using Eltador.ClickTracking;
using JetBrains.Annotations;

namespace Eltador.Gui.ClickTracking
{
	[DataContract]
	public class WindowUserAction : UserAction
	{
		[DataMember]
		public string WindowId { get; private set; }

		[DataMember]
		public WindowAction WindowAction { get; private set; }

		[DataMember]
		public double? Duration { get; private set; }

		public WindowUserAction(string windowId, WindowAction windowAction, [CanBeNull] double? duration = null)
		{
			// Close and Deactivate must carry a duration, while Open and Activate may omit it.
			if ((windowAction == WindowAction.Close || windowAction == WindowAction.Deactivate) && duration == null)
			{
				throw new ArgumentNullException(nameof(duration));
			}

			WindowId = windowId;
			WindowAction = windowAction;
			Duration = duration;
		}

		public override UserActionType ActionType => UserActionType.Window;
	}
}
