/*
 * Builds a multi-line, indented text dump of a Revit rendering asset for debugging. GetDebugString
 * switches the thread to invariant culture, writes the asset name, then hands off to AddProperties
 * and AddProperty. Those two recurse into each other, and each nesting level adds two spaces of
 * indent. GetValueOf turns one property into its value plus a type tag.
 */
using System.Linq;
using Autodesk.Revit.Utility;

namespace Eltador.Revit.Plugin.Materials
{
    public static class AssetDebugger
    {
        public static string GetDebugString(Asset asset)
        {
            // The caller's culture is saved so the finally block can put it back, even when
            // formatting throws.
            var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Set invariant culture while generating debug string. This is required to have points in doubles instead of other symbols (commas etc.)
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                var result = new System.Text.StringBuilder();
                result.AppendLine($"Asset: {asset.Name}");
                // Top-level properties start at indent 0, and nested ones go in by 2 per level.
                AddProperties(asset, result, 0);
                return result.ToString();
            }

            finally
            {
                // reset culture
                System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
            }
        }

        /// <summary>
        /// Walks the indices 0 to Size-1 and writes each property at the same indent. An asset with
        /// Size 0 writes nothing.
        /// </summary>
        private static void AddProperties(AssetProperties asset, System.Text.StringBuilder result, int indent)
        {
            var numProperties = asset.Size;
            for (int i = 0; i < numProperties; i++)
            {
                AddProperty(RevitMultiVersion.Get(asset, i), result, indent);
            }
        }

        /// <summary>
        /// Writes "name: value" at the current indent. It then recurses into connected properties
        /// and, if the property is itself a container, into its children, both two spaces deeper.
        /// For example, a property at indent 2 puts its children at indent 4.
        /// </summary>
        private static void AddProperty(AssetProperty property, System.Text.StringBuilder result, int indent)
        {
            var indentString = new string(' ', indent);

            result.AppendLine($"{indentString}{property.Name}: {GetValueOf(property)}");

            foreach (var p in property.GetAllConnectedProperties())
            {
                AddProperty(p, result, indent + 2);
            }

            if (property is AssetProperties assetProperties)
            {
                AddProperties(assetProperties, result, indent + 2);
            }
        }

        /// <summary>
        /// The "R" format round-trips doubles and floats, so the printed text holds the full stored
        /// value. Types not matched here fall back to ToString.
        /// </summary>
        private static string GetValueOf(AssetProperty property)
        {
            switch (property)
            {
                case AssetPropertyBoolean boolValue:
                    return $"{boolValue.Value} (bool)";
                case AssetPropertyDouble doubleValue:
                    return $"{doubleValue.Value:R} (double)";
                case AssetPropertyFloat floatValue:
                    return $"{floatValue.Value:R} (float)";
                case AssetPropertyDistance distanceValue:
                    var unit = distanceValue.GetUnitAsString();
                    return $"{distanceValue.Value:R} ({unit})";
                case AssetPropertyEnum enumValue:
                    return $"{enumValue.Value} (enum)";
                case AssetPropertyInteger integerValue:
                    return $"{integerValue.Value} (int)";
                case AssetPropertyInt64 longValue:
                    return $"{longValue.Value} (long)";
                case AssetPropertyUInt64 ulongValue:
                    return $"{ulongValue.Value} (ulong)";
                case AssetPropertyString stringValue:
                    return $"{stringValue.Value} (string)";
                case AssetPropertyDoubleArray2d a2dValue:
                    // Only indices 0 and 1 are read, one per component of a 2D value.
                    return $"[{a2dValue.Value[0]:R} / {a2dValue.Value[1]:R}]";
                case AssetPropertyDoubleArray3d a3dValue:
                    return "[" + string.Join(" / ", RevitMultiVersion.GetValueAsDoubles(a3dValue).Select(x => x.ToString("R"))) + "]";
                case AssetPropertyDoubleArray4d a4dValue:
                    return "[" + string.Join(" / ", RevitMultiVersion.GetValueAsDoubles(a4dValue).Select(x => x.ToString("R"))) + "]";
                default:
                    return property.ToString();
            }
        }
    }
}
