using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Collaboration
{
    /// <summary>
    /// Maps issue states to the BCF topic status strings listed in the export's extension schema,
    /// and back. A status that is not listed reads as Unknown.
    /// </summary>
    public static class BcfStatusToCollaborationStateConverter
    {
        private static readonly IReadOnlyDictionary<int, string> BcfStatusById = new Dictionary<int, string>
        {
            [0] = "New",
            [1] = "Open",
            [2] = "Done",
            [3] = "Removed",
        };

        public static string ConvertCollaborationIssueStateToBcf(CollaborationIssueState state)
        {
            return state != null && BcfStatusById.TryGetValue(state.Id, out var status) ? status : null;
        }

        public static CollaborationIssueState ConvertBcfToCollaborationIssueState(string topicStatus)
        {
            foreach (var pair in BcfStatusById)
            {
                if (string.Equals(pair.Value, topicStatus?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return CollaborationIssueState.EltadorStates.First(s => s.Id == pair.Key);
                }
            }

            return CollaborationIssueState.Unknown;
        }
    }
}
