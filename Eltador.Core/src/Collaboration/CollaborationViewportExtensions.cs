/*
 * Reflection helpers for viewports. They list the Guid properties of IViewport that carry
 * ResourceGuidAttribute, give setter callbacks with old and new values, and copy publicly settable
 * properties between two instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Eltador.Collaboration
{
    public static class CollaborationViewportExtensions
    {
        public static IEnumerable<Guid> GetResourceGuids<T>(this T issue) where T : IViewport
        {
            // Unset (default) guids are left out of the result.
            return GetResourceProperties().Select(pi => (Guid)pi.GetValue(issue)).Where(g => g != default);
        }

        public static IEnumerable<Tuple<Action<Guid>, Guid, Guid>> GetResourceUpdateMethods<T>(this T issue, T oldIssue) where T : IViewport
        {
            foreach(var resourceProp in GetResourceProperties())
            {
                // With no old issue, each old guid is reported as default, so every resource
                // counts as changed.
                var oldGuid = oldIssue != null ? (Guid)resourceProp.GetValue(oldIssue) : default;
                var newGuid = (Guid)resourceProp.GetValue(issue);
                // Each tuple holds a setter for that property on the new issue, then the old guid,
                // then the new guid.
                yield return Tuple.Create((Action<Guid>)(guid => resourceProp.SetValue(issue, guid)), oldGuid, newGuid);
            }
        }

        private static IEnumerable<PropertyInfo> GetResourceProperties()
        {
            // Reflects on IViewport itself, not on T, so only attributes declared on the interface
            // count.
            return typeof(IViewport).GetProperties()
                                    .Where(p => p.PropertyType == typeof(Guid) && p.GetCustomAttribute<ResourceGuidAttribute>() != null);
        }

        /// <summary>
        /// Copies all public properties with a public setter to the instance
        /// </summary>
        public static void CopyFrom<T>(this T viewport, T other) where T : IViewport
        {
            // Uses the static type T, so properties that exist only on a derived runtime type are
            // not copied.
            foreach(var prop in typeof(T).GetProperties().Where(p => p.SetMethod?.IsPublic == true))
            {
                prop.SetValue(viewport, prop.GetValue(other));
            }
        }
    }
}
