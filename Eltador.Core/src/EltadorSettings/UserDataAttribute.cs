/*
 * Marks classes or properties as user data, and replaces their values with a redaction marker when
 * text is produced for them.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Indicates that a memberInfo contains 'user data' and that the member value should be censored when the user requests that it be.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class UserDataAttribute : System.Attribute
    {
        private static readonly ConcurrentDictionary<MemberInfo, UserDataAttribute> AttributeCache =
            new ConcurrentDictionary<MemberInfo, UserDataAttribute>();

        public bool IsFilePath { get; set; }

        public static string CensorValueIfUserData(MemberInfo memberInfo, object value)
        {
            // Members without the attribute are cached too, with a null result, so the attribute
            // lookup runs once per member.
            var userDataAttribute = AttributeCache.GetOrAdd(memberInfo,
                mi => (UserDataAttribute) mi.GetCustomAttributes(typeof(UserDataAttribute), true).FirstOrDefault());
            var valueAsString = value?.ToString();
            if (userDataAttribute != null && !string.IsNullOrEmpty(valueAsString))
            {
                // File paths keep their extension, so "scene.obj" becomes "[REDACTED].obj"; null
                // or empty values are returned unchanged, even on marked members.
                return userDataAttribute.IsFilePath
                    ? $"[REDACTED]{Path.GetExtension(valueAsString)}"
                    : "[REDACTED]";
            }
            return valueAsString;
        }
    }
}
