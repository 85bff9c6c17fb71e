using System;
using Eltador.Collaboration;
using Eltador.ClickTracking;
using Eltador.Gui.ClickTracking;

namespace Eltador.Gui.Collaboration
{
    /// <summary>
    /// Provides static events and methods to observe and record collaboration related user activity.
    /// </summary>
    public static class CollaborationObserver
    {
        /// <summary>
        /// Gets or sets a value indicating whether to ignore the next issue creation call. This should only be used temporary, e.g. after context menu entry was used for issue creation.
        /// </summary>
        private static bool _ignoreNextIssueCreationCall = false;

        /// <summary>
        /// When this event is raised, features that require information on collaboration actions can catch this event
        /// to handle the collaborative user action. It receives a <see cref="UserAction"/> with all information necessary for the subscriber.
        /// </summary>
        public static event EventHandler<UserAction> CollaborationAction;

        /// <summary>
        /// Triggers the <see cref="CollaborationAction"/> event with information on collaboration mode entering, containing the initial <see cref="CollaborationIssuesSource"/>.
        /// </summary>
        public static void OnModeEntered(CollaborationIssuesSource issuesSource)
        {
            // The sender is always null because the class is static; subscribers must rely only on
            // the UserAction.
            CollaborationAction?.Invoke(null, new EnterCollaborationModeCommandExecutedUserAction(issuesSource));
        }

        /// <summary>
        /// Triggers the <see cref="CollaborationAction"/> event with information on collaboration source changes, containing the new <see cref="CollaborationIssuesSource"/>.
        /// </summary>
        public static void OnSourceChanged(CollaborationIssuesSource issuesSource)
        {
            CollaborationAction?.Invoke(null, new CollaborationSourceChangedUserAction(issuesSource));
        }

        /// <summary>
        /// Triggers the <see cref="CollaborationAction"/> event with information that an issue was created.
        /// </summary>
        public static void OnIssueCreated()
        {
            // A creation that follows OnIssueCreatedViaContextMenu is not raised again, because
            // that call already raised the event.
            if (!_ignoreNextIssueCreationCall)
            {
                CollaborationAction?.Invoke(null, new CollaborationIssueCreatedUserAction());
            }

            // The flag is cleared on every call, so one context-menu creation suppresses at most
            // one later event.
            _ignoreNextIssueCreationCall = false;
        }

        /// <summary>
        /// Triggers the <see cref="CollaborationAction"/> event with information that an issue was created from context menu.
        /// </summary>
        public static void OnIssueCreatedViaContextMenu(GuiMode sourceGuiMode)
        {
            // Unlike OnIssueCreated, this event records the GUI mode the creation came from.
            CollaborationAction?.Invoke(null, new CollaborationIssueCreatedUserAction(sourceGuiMode));
            
            // We don't want to track an additional issue creation event when the OnIssueCreated is triggered
            // next, in order to avoid duplications
            _ignoreNextIssueCreationCall = true;
        }
    }
}
