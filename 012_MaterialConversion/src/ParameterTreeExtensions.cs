/*
 * Walks the children of an ElementAccessor by index to serialize them, find one by name, or read a
 * numeric value.
 */
using System;

namespace MaterialConversion {
    /// <summary>
    ///   This class defines various extension methods for parameter trees
    /// </summary>
    internal static class ParameterTreeExtensions {
        /// <summary>
        /// Each child adds its name, a separator resource string, its own serialized form and a
        /// closing resource string; with no children the result is empty.
        /// </summary>
        public static string SerializeTree(this ElementAccessor host) {
            string result = string.Empty;

            int count = 0;
            while (count < host.Count) {
                AssetProperty property = host[count];
                result += property.Name + StringResources.ReadString(4920) + property.SerializeTree() + StringResources.ReadString(4927);
                count++;
            }

            return result;
        }

        public static bool HasChildNamed(this ElementAccessor host, string value) {
            int count = 0;
            while (count < host.Count) {
                // The comparison is ordinal and case-sensitive, and the first match ends the scan.
                if (host[count].Name == value) {
                    return true;
                }

                count++;
            }

            return false;
        }

        public static float ReadFloatValue(this ElementAccessor param) {
            try {
                // A length child is tried before a double child, and a length is scaled by
                // ConvertToDisplayFloat. If neither child exists or a cast fails, 0 is returned,
                // which looks the same as a stored zero.
                if (param.HasChildNamed(StringResources.ReadString(4930))) {
                    return ColorReader.ConvertToDisplayFloat((LengthValueNode) param[StringResources.ReadString(4930)]);
                }

                if (param.HasChildNamed(StringResources.ReadString(4943))) {
                    return (float) ((DoubleValueNode) param[StringResources.ReadString(4943)]).Value;
                }

                return 0.0f;
            } catch (Exception _) {
                return 0.0f;
            }
        }
    }
}
