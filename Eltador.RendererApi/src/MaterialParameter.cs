/*
 * Carries one material's settings in a field layout meant to be marshaled to the native renderer,
 * and renders them as text lines built from format strings in StringTable. DiffLines compares two
 * materials by splitting both texts into lines and removing the lines they share. Its result
 * therefore depends on ToString printing one setting per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using RendererInterop;

namespace Eltador.RendererApi
{
    [Serializable]
    public struct MaterialParameter
    {
        /// <summary>
        /// Marshaled as one byte, so the native side sees a single-byte flag rather than the
        /// four-byte default used for bool.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool doubleSided;

        public float opacity;

        // Colors
        public float diffuseColorR;
        public float diffuseColorG;
        public float diffuseColorB;
        public float diffuseColorA_DUMMY;

        public float imageFade;

        public float emissiveColorR;
        public float emissiveColorG;
        public float emissiveColorB;
        public float emissiveStrength;

        public float tintColorR;
        public float tintColorG;
        public float tintColorB;
        public float tintColorA_DUMMY;

        // PBR Parameters
        public float roughness;

        public float bumpAmount;

        public float metallic;
        public float specular;
        public float refraction;

        // ----------------------------------------------------------------------------

        public static readonly MaterialParameter Default = new MaterialParameter()
        {
            opacity = 1.0f,
            diffuseColorR = 1.0f, diffuseColorG = 1.0f, diffuseColorB = 1.0f,
            tintColorR = 1.0f, tintColorG = 1.0f, tintColorB = 1.0f,
            roughness = 0.9f,
            specular = 0.5f
        };

        public BillboardType billboardType;

        /// <see cref="MaterialType"/>
        [MarshalAs(UnmanagedType.U8)]
        public UInt64 materialType;

        [MarshalAs(UnmanagedType.U1)]
        public bool isSolidGlass;

        /// <summary>
        /// How the bump texture is read; grass and water parameters apply to those material types.
        /// </summary>
        public BumpMapKind bumpMapKind;

        public GrassParams grassParams;

        public WaterParams waterParams;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Flag and type lines are written only when set, so two materials that differ only
            // here differ by a whole line in DiffLines. The numeric lines after them are always
            // written.
            if (doubleSided)
            {
                sb.AppendLine(StringTable.ReadString(1));
            }

            if (isSolidGlass)
            {
                sb.AppendLine(StringTable.ReadString(24));
            }

            if (billboardType != BillboardType.None)
            {
                sb.AppendLine(billboardType.ToString());
            }

            if (materialType != 0)
            {
                sb.AppendLine(((MaterialType)materialType).ToString());
            }

            // The arguments to ReadString are byte offsets into the decrypted table, not ordinal
            // indexes. Each format's placeholders must match the arguments passed with it.
            sb.AppendLine(string.Format(StringTable.ReadString(47), opacity));

            sb.AppendLine(string.Format(StringTable.ReadString(76),
                diffuseColorR, diffuseColorG, diffuseColorB));

            sb.AppendLine(string.Format(StringTable.ReadString(139), imageFade));

            sb.AppendLine(string.Format(StringTable.ReadString(172),
                emissiveColorR, emissiveColorG, emissiveColorB, emissiveStrength));

            sb.AppendLine(string.Format(StringTable.ReadString(249),
                tintColorR, tintColorG, tintColorB));

            sb.AppendLine(string.Format(StringTable.ReadString(306), roughness));

            sb.AppendLine(string.Format(StringTable.ReadString(335), bumpAmount));

            sb.AppendLine(string.Format(StringTable.ReadString(366), metallic));

            sb.AppendLine(string.Format(StringTable.ReadString(393), specular));

            sb.AppendLine(string.Format(StringTable.ReadString(420), refraction));

            return sb.ToString();
        }

        /// <summary>
        /// Computes a string of the lines of <see cref="MaterialParameter.ToString"/>
        /// that are not shared by left and right: first those only in left,
        /// then those only in right.
        /// </summary>
        public static string DiffLines(
            MaterialParameter left,
            MaterialParameter right)
        {
            // AppendLine ends lines with Environment.NewLine, so on Windows each piece keeps a
            // trailing carriage return. Both sides keep it alike, so equal settings still compare
            // equal.
            var leftMembers = left.ToString()
                .Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            var rightMembers = right.ToString()
                .Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            // For each left line, Remove deletes one matching right line and reports success,
            // which drops the left line too, so duplicates cancel one for one. Example: left [A,
            // B, B] and right [B, C] leave left [A, B] and right [C].
            int leftCount = leftMembers.RemoveAll(rightMembers.Remove);

            // Left-only lines use one format and right-only lines another, joined by the same
            // separator string. The separator between the two groups is always added, even when
            // either group is empty.
            var result = string.Join(StringTable.ReadString(451), (from t in leftMembers select string.Format(StringTable.ReadString(1028), t))
                .ToArray())
                + StringTable.ReadString(451)
                + string.Join(StringTable.ReadString(451), (from t in rightMembers select string.Format(StringTable.ReadString(1037), t))
                .ToArray());

            return result;
        }
    }
}
