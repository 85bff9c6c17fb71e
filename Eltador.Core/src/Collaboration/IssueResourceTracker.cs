/*
 * Holds resource data in memory under freshly generated guids until an issue is saved, and drops
 * the entries that belong to a given issue.
 */
using System;
using System.Collections.Generic;

namespace Eltador.Collaboration
{
    public class IssueResourceTracker : Dictionary<Guid, CollaborationResourceData>
    {
        /// <summary>
        /// Add given data to resource tracker, returns resource guid
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public Guid CreateResource(CollaborationResourceData data)
        {
            // Only a null Data is rejected; other fields are not checked.
            if (data.Data is null)
                throw new ArgumentException("Resource contains no data.");
            var guid = Guid.NewGuid();
            this[guid] = data;
            return guid;
        }

        public void ClearIssueResources(ICollaborationIssue issue)
        {
            foreach (var guid in issue.GetResourceGuids())
            {
                // Guids with no entry are skipped, since Dictionary.Remove just returns false for
                // them.
                Remove(guid);
            }
        }
    }
}
