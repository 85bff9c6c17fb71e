/*
 * Renders a Revit visual Asset as an indented multi-line text dump, with one line per property
 * giving its value and a type tag. GetDebugString sets up the buffer and the culture.
 * AddProperties and AddProperty then recurse into each other: each property line is followed by
 * its connected properties and, for nested property sets, its children, with every level indented
 * two more spaces. GetValueOf turns a single property into text.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Autodesk.Revit.DB.Visual;
using Eltador.Revit.Plugin.ExtensionMethods;

namespace Eltador.Revit.Plugin.Export
{
    public static class AssetDebugger
    {
        /// <summary>
        /// For an asset holding one double property with value 0.5, the result is the line "Asset:
        /// " plus the asset name, followed by the property name, a colon and "0.5 (double)". Nested
        /// levels are prefixed with two more spaces each.
        /// </summary>
        public static string GetDebugString(Asset asset)
        {
            // The thread culture is switched to invariant because string.Format and the
            // interpolated strings in GetValueOf format with the current culture. Without this, a
            // culture with a comma decimal separator would print 0,5 instead of 0.5. The finally
            // block restores the caller's culture even if reading a property throws.
            var oldCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("Asset: " + asset.Name);
                AddProperties(asset, stringBuilder, indent: 0);
                return stringBuilder.ToString();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = oldCulture;
            }
        }

        /// <summary>
        /// Walks the properties by index from 0 to Size-1, so an empty set writes nothing.
        /// </summary>
        private static void AddProperties(AssetProperties asset, StringBuilder result, int indent)
        {
            var size = asset.Size;
            for (var i = 0; i < size; i++)
            {
                var property = asset.Get(i);
                AddProperty(property, result, indent);
            }
        }

        private static void AddProperty(AssetProperty property, StringBuilder result, int indent)
        {
            var indentString = new string(' ', indent);
            result.AppendLine(indentString + property.Name + ": " + GetValueOf(property));

            // Connected properties are written directly below their owner, one level deeper, and
            // before any nested children.
            foreach (var connected in property.GetAllConnectedProperties())
            {
                AddProperty(connected, result, indent + 2);
            }

            if (property is AssetProperties children)
            {
                AddProperties(children, result, indent + 2);
            }
        }

        /// <summary>
        /// Doubles and floats use the R round-trip format, so the printed text parses back to the
        /// same value. Distances are tagged with their unit name from the multi-version unit
        /// helper. Any other kind falls back to ToString.
        /// </summary>
        private static string GetValueOf(AssetProperty property)
        {
            switch (property)
            {
                case AssetPropertyBoolean val:
                    return string.Format("{0} (bool)", val.Value);
                case AssetPropertyDouble val:
                    return string.Format("{0:R} (double)", val.Value);
                case AssetPropertyFloat val:
                    return string.Format("{0:R} (float)", val.Value);
                case AssetPropertyDistance val:
                    var unitString = RevitMultiVersionUnitExtensions.GetUnitAsString(val);
                    return string.Format("{0:R} ({1})", val.Value, unitString);
                case AssetPropertyEnum val:
                    return string.Format("{0} (enum)", val.Value);
                case AssetPropertyInteger val:
                    return string.Format("{0} (int)", val.Value);
                case AssetPropertyInt64 val:
                    return string.Format("{0} (long)", val.Value);
                case AssetPropertyUInt64 val:
                    return string.Format("{0} (ulong)", val.Value);
                case AssetPropertyString val:
                    return val.Value + " (string)";
                // 2d vectors index Value directly, while 3d and 4d vectors go through
                // GetValueAsDoubles. All of them print as [a / b / ...] with no type tag.
                case AssetPropertyDoubleArray2d val:
                    return $"[{val.Value[0]:R} / {val.Value[1]:R}]";
                case AssetPropertyDoubleArray3d val:
                    return $"[{string.Join(" / ", val.GetValueAsDoubles().Select(x => x.ToString("R")))}]";
                case AssetPropertyDoubleArray4d val:
                    return $"[{string.Join(" / ", val.GetValueAsDoubles().Select(x => x.ToString("R")))}]";
            }

            return property.ToString();
        }
    }
}
