/*
 * Turns a sort direction and an issue property name into a sign ("+" or "-") and a field name for
 * sorting BIM Track issues. The default sorts by Id ascending.
 */
using System.ComponentModel;

namespace Eltador.Collaboration.BimTrack
{
    public class BimTrackSortOption : ICollaborationIssuesSortOption
    {
        public static readonly BimTrackSortOption DefaultSortOption = new BimTrackSortOption(ListSortDirection.Ascending, nameof(IBimTrackIssue.Id));

        public string SortDirection { get; }
        public string Option { get; }
        
        public BimTrackSortOption(ListSortDirection sortDirection, string issuePropertyName)
        {
            // Ascending gives "+"; any other direction value gives "-".
            SortDirection = sortDirection == ListSortDirection.Ascending ? "+" : "-";
            switch (issuePropertyName)
            {
                case nameof(IBimTrackIssue.Id):
                    Option = "Number";
                    break;
                case nameof(IBimTrackIssue.Title):
                    Option = "Title";
                    break;
                case nameof(IBimTrackIssue.State):
                    Option = "Status";
                    break;
                // Any other property name, including null, falls back to "Number", the same field
                // Id maps to.
                default:
                    Option = "Number";
                    break;
            }
        }
    }
}
