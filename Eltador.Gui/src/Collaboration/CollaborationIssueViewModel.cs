/*
 * Wraps one collaboration issue for editing. It records the issue's last-modified time, has the
 * provider create the issue it edits, and attaches a validator when one is given. Validity,
 * editability and unsaved-change state are all derived from that issue.
 */
using System;
using System.Linq;
using Eltador.Cad.Documents;
using Eltador.Collaboration;

namespace Eltador.Gui.Collaboration
{
    public class CollaborationIssueViewModel : ObservableObject
    {
        private readonly DateTimeOffset _initialLastModifiedTime;

        private string _commentInputText;

        public ICadDocument Document { get; }

        public ICollaborationIssue Issue { get; }

        public string CommentInputText { get => _commentInputText; set => SetProperty(ref _commentInputText, value); }

        public ICollaborationSnapshotData CollaborationSnapshotData { get; }

        public bool CanBeEdited { get; }

        /// <summary>
        /// All returns true for an empty sequence, so an issue that reports no errors counts as
        /// valid.
        /// </summary>
        public bool IsValid => this.Issue.GetAllErrors().All(r => r.IsValid);

        /// <summary>
        /// True for a new issue, for one modified after construction, or while the comment box
        /// holds non-whitespace text; a comment of only spaces does not count.
        /// </summary>
        public bool UnsavedChanges => this.Issue.IsNewIssue() || this.Issue.LastModified > _initialLastModifiedTime || !string.IsNullOrWhiteSpace(CommentInputText);

        public string SaveButtonText => this.Issue.IsNewIssue()
            ? Localization.Miscellaneous.Generic_Create_Button
            : Localization.Miscellaneous.Generic_Save_Button;

        public CollaborationIssueViewModel(ICollaborationIssue collaborationIssue, ICollaborationIssuesProvider issuesProvider, ICollaborationIssueValidator issueValidator, ICollaborationSnapshotData collaborationSnapshotData)
        {
            CollaborationSnapshotData = collaborationSnapshotData;
            Document = issuesProvider.Document;
            if (collaborationIssue == null)
            {
                throw new ArgumentNullException(nameof(collaborationIssue));
            }

            _initialLastModifiedTime = collaborationIssue.LastModified;
            Issue = issuesProvider.CreateIssue(collaborationIssue);
            if (issueValidator != null)
            {
                Issue.SetValidator(issueValidator);
            }

            // False only when the issue is archivable and IsArchived is true; issues that are not
            // archivable stay editable.
            CanBeEdited = (Issue as IArchivableCollaborationIssue)?.IsArchived != true;
        }
    }
}
