// Part of the EltadorVRayConv stand-in (the V-Ray scene conversion library VrsceneExporter calls): the plugin
// blocks the Importer collects and their text form, `PluginType name { param=value; }`, as V-Ray scene files hold them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EltadorVRayConv
{
    /// <summary>One V-Ray plugin instance.</summary>
    internal sealed class PluginBlock
    {
        public PluginBlock(string type, string name, string comment = null)
        {
            Type = type;
            Name = name;
            Comment = comment;
        }

        public string Type { get; }
        public string Name { get; }
        public string Comment { get; }
        public List<KeyValuePair<string, object>> Params { get; } = new List<KeyValuePair<string, object>>();

        public PluginBlock Set(string param, object value)
        {
            if (value != null)
            {
                Params.Add(new KeyValuePair<string, object>(param, value));
            }
            return this;
        }
    }

    /// <summary>A reference to another plugin, optionally to one of its outputs (name::output).</summary>
    internal sealed record PluginRef(string Name, string Output = null);

    /// <summary>A file the scene points at; copied beside the scene file when related files are copied.</summary>
    internal sealed record FileRef(string Path);

    /// <summary>A colour with alpha (AColor); ApiColor alone is written as Color.</summary>
    internal sealed record AColor(ApiColor Color);

    /// <summary>A list of plugin references or strings: List(...).</summary>
    internal sealed record ValueList(object[] Items);

    /// <summary>One mesh map channel: List(index, vertices, faces).</summary>
    internal sealed record MapChannel(int Index, ApiVector[] Vertices, int[] Faces);

    internal static class SceneText
    {
        public static string Write(IEnumerable<string> header, IEnumerable<PluginBlock> blocks, bool hexLists, Func<string, string> mapFile)
        {
            var sb = new StringBuilder();
            foreach (var line in header)
            {
                sb.Append("// ").Append(line).Append('\n');
            }
            foreach (var block in blocks)
            {
                sb.Append('\n');
                if (block.Comment != null)
                {
                    sb.Append("// ").Append(block.Comment).Append('\n');
                }
                sb.Append(block.Type).Append(' ').Append(block.Name).Append(" {\n");
                foreach (var param in block.Params)
                {
                    sb.Append("  ").Append(param.Key).Append('=').Append(Value(param.Value, hexLists, mapFile)).Append(";\n");
                }
                sb.Append("}\n");
            }
            return sb.ToString();
        }

        private static string Value(object value, bool hex, Func<string, string> mapFile)
        {
            switch (value)
            {
                case bool b: return b ? "1" : "0";
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case float f: return Float(f);
                case double d: return Float((float)d);
                case string s: return Quote(s);
                case FileRef file: return Quote(mapFile(file.Path));
                case PluginRef r: return r.Output == null ? r.Name : r.Name + "::" + r.Output;
                case ApiColor c: return $"Color({Float(c.r)}, {Float(c.g)}, {Float(c.b)})";
                case AColor ac: return $"AColor({Float(ac.Color.r)}, {Float(ac.Color.g)}, {Float(ac.Color.b)}, {Float(ac.Color.a)})";
                case ApiVector v: return Vector(v);
                case ApiMatrix m: return Matrix(m);
                case ApiTransform t: return $"Transform({Matrix(t.Matrix)}, {Vector(t.Offset)})";
                case int[] ints: return hex ? $"ListIntHex(\"{Hex(ints.SelectMany(BitConverter.GetBytes))}\")" : $"ListInt({string.Join(", ", ints.Select(i => i.ToString(CultureInfo.InvariantCulture)))})";
                case ApiVector[] vectors:
                    return hex
                        ? $"ListVectorHex(\"{Hex(vectors.SelectMany(v => new[] { v.x, v.y, v.z }).SelectMany(BitConverter.GetBytes))}\")"
                        : $"ListVector({string.Join(", ", vectors.Select(Vector))})";
                case MapChannel ch: return $"List(List({ch.Index}, {Value(ch.Vertices, hex, mapFile)}, {Value(ch.Faces, hex, mapFile)}))";
                case ValueList list: return $"List({string.Join(", ", list.Items.Select(x => Value(x, hex, mapFile)))})";
                default: throw new NotSupportedException($"No scene text form for {value.GetType().Name}.");
            }
        }

        private static string Hex(IEnumerable<byte> bytes)
        {
            // V-Ray's hex lists hold the raw little-endian bytes of each 32-bit value.
            var sb = new StringBuilder();
            foreach (var b in bytes)
            {
                sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        // Shortest text that reads back as the same float (e.g. 0.1, 1E-05); -0 is written as 0.
        private static string Float(float f) => (f == 0f ? 0f : f).ToString(CultureInfo.InvariantCulture);

        private static string Vector(ApiVector v) => $"Vector({Float(v.x)}, {Float(v.y)}, {Float(v.z)})";

        private static string Matrix(ApiMatrix m) =>
            $"Matrix({Vector(new ApiVector(m.m00, m.m01, m.m02))}, {Vector(new ApiVector(m.m10, m.m11, m.m12))}, {Vector(new ApiVector(m.m20, m.m21, m.m22))})";

        private static string Quote(string s) => "\"" + (s ?? string.Empty).Replace("\\", "/").Replace("\"", "\\\"") + "\"";
    }
}
