/*
 * Helpers for collaboration issues that detect unsaved issues, collect resource guids from the
 * default viewport, and list settable properties by reflection.
 */
using System.Linq;

namespace Eltador.Collaboration
{
    public static class CollaborationIssueExtensions
    {
        /// <summary>
        /// An id of zero marks an issue not yet saved.
        /// </summary>
        public static bool IsNewIssue(this ICollaborationIssue issue) =>
            issue.Id == 0;

        public static System.Collections.Generic.IEnumerable<System.Guid> GetResourceGuids<T>(this T issue)
            where T : ICollaborationIssue
        {
            // A null default viewport yields an empty sequence, not null.
            var issueResources = (issue.DefaultViewport?.GetResourceGuids()) ??
                                 Enumerable.Empty<System.Guid>();
            return issueResources;
        }

        public static System.Reflection.PropertyInfo[] GetWriteableProperties<T>() where T : ICollaborationIssue
        {
            // DeclaredOnly excludes inherited properties, and only those with a public setter are
            // returned.
            var properties = typeof(T).GetProperties(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.DeclaredOnly);
            return properties.Where(p => p.SetMethod?.IsPublic == true).ToArray();
        }
    }
}
