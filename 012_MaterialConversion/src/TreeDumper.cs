/*
 * Renders an asset property tree as indented text, with one line per property holding its name and
 * a formatted value. Dump writes a header line with the source's name. DumpProperties then walks
 * an accessor's indexed properties, and DumpProperty recurses into each property's connected
 * properties and, when the property is also an accessor, into its indexed properties. Each nesting
 * level adds two spaces of indent. FormatValue chooses a type-specific format for known node and
 * value types and otherwise falls back to the property's own value string.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace MaterialConversion
{
    public static class TreeDumper
    {
        public static string Dump(ElementSource source)
        {
            CultureInfo originalCultureInfo = Thread.CurrentThread.CurrentCulture;
            // The invariant culture makes numbers format the same whatever the user's locale is.
            // The finally block restores the caller's culture even if the walk throws.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                StringBuilder stringBuilder2 = stringBuilder.AppendLine(StringResources.ReadString(5079) + ((AssetProperty)source).Name);
                TreeDumper.DumpProperties(source, stringBuilder, 0);
                return stringBuilder.ToString();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalCultureInfo;
            }
        }

        private static void DumpProperties(ElementAccessor accessor, StringBuilder builder, int indentation)
        {
            // Count is read once, and properties are fetched by index in ascending order.
            int count = accessor.Count;
            for (int i = 0; i < count; i++)
            {
                TreeDumper.DumpProperty(accessor.GetProperty(i), builder, indentation);
            }
        }

        private static void DumpProperty(AssetProperty property, StringBuilder builder, int indentation)
        {
            // Indentation counts spaces, so a grandchild of a top-level property starts with four.
            string indent = new string(' ', indentation);

            builder.AppendLine(indent + property.Name + StringResources.ReadString(5094) + TreeDumper.FormatValue(property));

            // Connected properties are printed before any indexed children, so they appear
            // directly beneath their owner.
            foreach (AssetProperty childNode in property.GetConnectedProperties())
                TreeDumper.DumpProperty(childNode, builder, indentation + 2);

            // A property that is itself an accessor adds its indexed properties at the same deeper
            // indent as its connected properties.
            if (property is ElementAccessor group)
            {
                TreeDumper.DumpProperties(group, builder, indentation + 2);
            }
        }

        private static string FormatValue(AssetProperty property)
        {
            // The type tests run in this order and the first match wins. If one listed type
            // derives from another, whichever test comes first formats it.
            CodeNode_VertexColor codeNode_VertexColor = property as CodeNode_VertexColor;

            if (codeNode_VertexColor != null) {
                return string.Format(StringResources.ReadString(5099), codeNode_VertexColor.Value);
            }

            CodeNode_SRGBAConstant codeNode_SRGBAConstant = property as CodeNode_SRGBAConstant;
            if (codeNode_SRGBAConstant != null)
            {
                return string.Format(StringResources.ReadString(5120), codeNode_SRGBAConstant.Value);
            }

            CodeNode_LinearRGBAConstant codeNode_LinearRGBAConstant = property as CodeNode_LinearRGBAConstant;
            if (codeNode_LinearRGBAConstant != null)
            {
                return string.Format(StringResources.ReadString(5149), codeNode_LinearRGBAConstant.Value);
            }

            CodeNode_VectorConstant codeNode_VectorConstant = property as CodeNode_VectorConstant;
            if (codeNode_VectorConstant != null)
            {
                // Vector constants also pass their dimension to the template as a second argument.
                return string.Format(StringResources.ReadString(5176), codeNode_VectorConstant.Value, codeNode_VectorConstant.Dimension);
            }

            CodeNode_ScalarConstant codeNode_ScalarConstant = property as CodeNode_ScalarConstant;
            if (codeNode_ScalarConstant != null)
            {
                return string.Format(StringResources.ReadString(5199), codeNode_ScalarConstant.Value);
            }

            CodeNode_Float4Constant codeNode_Float4Constant = property as CodeNode_Float4Constant;
            if (codeNode_Float4Constant != null)
            {
                return string.Format(StringResources.ReadString(5220), codeNode_Float4Constant.Value);
            }
            
            CodeNode_Float3Constant codeNode_Float3Constant = property as CodeNode_Float3Constant;
            if (codeNode_Float3Constant != null)
            {
                return string.Format(StringResources.ReadString(5239), codeNode_Float3Constant.Value);
            }
            
            CodeNode_Float2Constant codeNode_Float2Constant = property as CodeNode_Float2Constant;
            if (codeNode_Float2Constant != null)
            {
                return string.Format(StringResources.ReadString(5260), codeNode_Float2Constant.Value);
            }
            
            StringAssetValue stringAssetValue = property as StringAssetValue;
            if (stringAssetValue != null)
            {
                // The raw string is not escaped; resource text is appended after it.
                return stringAssetValue.Value + StringResources.ReadString(5283);
            }

            CodeNode_SurfaceTextureTiling codeNode_SurfaceTextureTiling = property as CodeNode_SurfaceTextureTiling;
            if (codeNode_SurfaceTextureTiling != null)
            {
                // Only the first two tiling components are printed.
                return string.Format(StringResources.ReadString(5302), codeNode_SurfaceTextureTiling.Value[0], codeNode_SurfaceTextureTiling.Value[1]);
            }

            CodeNode_Vector2Parameter codeNode_Vector2Parameter = property as CodeNode_Vector2Parameter;
            if (codeNode_Vector2Parameter != null)
            {
                // Each component is formatted with a resource-supplied numeric format, which uses
                // the invariant culture set in Dump. The components are joined by a resource
                // separator and wrapped in resource-supplied opening and closing text.
                return StringResources.ReadString(1048) + string.Join(StringResources.ReadString(5333), codeNode_Vector2Parameter.Value.Select(value => value.ToString(StringResources.ReadString(15123)))) + StringResources.ReadString(1051);
            }

            CodeNode_Vector4Parameter codeNode_Vector4Parameter = property as CodeNode_Vector4Parameter;
            if (codeNode_Vector4Parameter != null)
            {
                // Uses the same layout as the two-component case, over every component the value
                // holds.
                return StringResources.ReadString(1048) + string.Join(StringResources.ReadString(5333), codeNode_Vector4Parameter.Value.Select(value => value.ToString(StringResources.ReadString(15123)))) + StringResources.ReadString(1051);
            }

            // Every other property type uses its own value string.
            return property.GetValueString();
        }
    }
}
