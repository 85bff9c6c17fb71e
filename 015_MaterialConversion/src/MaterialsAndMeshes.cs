/*
 * Plain data holders for a material conversion step. MaterialBase carries an id, a name and an
 * RGBA-style color, and SurfaceMaterial adds optional bitmaps, amplitudes and an attached
 * Material. MeshObject groups MeshPart instances, and each part keeps its own triangle, point,
 * normal and UV arrays. ObjectKey pairs an owner id with an index so it can serve as a dictionary
 * key. The IDetailProvider classes each build a fresh MaterialLayer tagged with one ToolEventKind,
 * and only the slots their own properties cover are filled.
 */
using System;
using Eltador.Sollavex.Plugin.Models;
using Color = System.Windows.Media.Color;

namespace MaterialConversion
{
    public sealed class SurfaceMaterial : MaterialBase
    {
        private readonly Bitmap2 mReflectionTextureId;
        private readonly Bitmap2 mDiffuseTextureId;
        private readonly Bitmap2 mMaskTextureId;
        private readonly double mBumpAmplitude;
        private readonly Bitmap2 mBumpTextureId;
        private readonly double mReflectionAmplitude;
        private readonly double mReflectionRoughness;
        private readonly Material mAttachedMaterial;

        /// <summary>
        /// Delegates to the full constructor with a default color (all components zero), null
        /// bitmaps and zero amplitudes. Only the attached material is kept, so readers of Diffuse,
        /// Mask, Bump or Reflection must expect null.
        /// </summary>
        public SurfaceMaterial(VgsId id, string name, Material attachedMaterial) : this(id, name, default(GlmSharp.dvec4), null, null, null, 0.0, null, 0.0, 0.0, attachedMaterial)
        {
        }

        /// <summary>
        /// Every argument is stored by reference as given, with no validation or copying. The
        /// fields named as texture ids actually hold the Bitmap2 objects themselves.
        /// </summary>
        public SurfaceMaterial(VgsId id, string name, GlmSharp.dvec4 color, Bitmap2 diffuse, Bitmap2 mask, Bitmap2 bump, double bumpAmplitude, Bitmap2 reflection, double reflectionAmplitude, double reflectionRoughness, Material attachedMaterial) : base(id, name, color)
        {
            mBumpTextureId = bump;
            mBumpAmplitude = bumpAmplitude;
            mReflectionTextureId = reflection;
            mReflectionAmplitude = reflectionAmplitude;
            mReflectionRoughness = reflectionRoughness;
            mDiffuseTextureId = diffuse;
            mMaskTextureId = mask;
            mAttachedMaterial = attachedMaterial;
        }

        public Bitmap2 Diffuse => mDiffuseTextureId;
        public Bitmap2 Mask => mMaskTextureId;
        public Bitmap2 Bump => mBumpTextureId;
        public double BumpAmplitude => mBumpAmplitude;
        public Bitmap2 Reflection => mReflectionTextureId;
        public double ReflectionAmplitude => mReflectionAmplitude;
        public double ReflectionRoughness => mReflectionRoughness;
        public Material AttachedMaterial => mAttachedMaterial;
    }

    /// <summary>
    /// Base for materials. Id and Color are fixed at construction, and Name is the only member that
    /// can change afterwards.
    /// </summary>
    public abstract class MaterialBase
    {
        private readonly VgsId mId;
        private string mName;
        private readonly GlmSharp.dvec4 mColor;

        protected MaterialBase(VgsId id, string name, GlmSharp.dvec4 color)
        {
            mId = id;
            // Goes through the property setter, which simply assigns the backing field, so it
            // behaves the same as a direct field write.
            Name = name;
            mColor = color;
        }

        public VgsId Id => mId;
        public string Name { get => mName; set => mName = value; }
        public GlmSharp.dvec4 Color => mColor;
    }

    /// <summary>
    /// Equality and hashing both use owner and index together. Two keys with the same owner but
    /// different indices are therefore distinct entries in a hash-based collection.
    /// </summary>
    public struct ObjectKey : IEquatable<ObjectKey>
    {
        public readonly VgsId owner;
        public readonly int index;

        public ObjectKey(VgsId owner, int index)
        {
            this.index = index;
            this.owner = owner;
        }

        public bool Equals(ObjectKey other)
        {
            return owner.Equals(other.owner) && index == other.index;
        }

        public override bool Equals(object obj)
        {
            if (obj is ObjectKey key)
            {
                return Equals(key);
            }

            return false;
        }

        /// <summary>
        /// The owner's hash is multiplied by 397 and XORed with the index. The unchecked block
        /// makes overflow wrap instead of throwing. Example: owner hash 1 and index 2 give 397 ^ 2
        /// = 399.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (owner.GetHashCode() * 397) ^ index;
            }
        }


        public override string ToString()
        {
            // The index is labelled MaterialIndex here, which suggests the key's second part
            // identifies a material slot of the owner.
            return $"Id: {this.owner}, MaterialIndex: {this.index}";
        }
    }

    public class MeshObject
    {
        private readonly VgsId mId;
        /// <summary>
        /// Starts as an empty array rather than null, so a new MeshObject can be enumerated safely.
        /// The setter replaces the whole array and accepts whatever is assigned, including null.
        /// </summary>
        private MeshPart[] mSubparts = new MeshPart[0];

        public MeshObject(VgsId id)
        {
            mId = id;
        }

        public VgsId Id => mId;
        public MeshPart[] Subparts { get => mSubparts; set => mSubparts = value; }
    }

    public class MeshPart
    {
        private readonly GlmSharp.dvec3[] mNormals;
        private readonly GlmSharp.dvec3[] mPoints;
        private readonly GlmSharp.ivec3[] mTriangles;
        private readonly GlmSharp.dvec2[] mUvs;

        /// <summary>
        /// The four arrays are kept by reference, and no lengths are compared against each other or
        /// against the triangle entries.
        /// </summary>
        public MeshPart(GlmSharp.ivec3[] triangles, GlmSharp.dvec3[] points, GlmSharp.dvec3[] normals, GlmSharp.dvec2[] uvs)
        {
            mTriangles = triangles;
            mPoints = points;
            mNormals = normals;
            mUvs = uvs;
        }

        public GlmSharp.dvec3[] Normals => mNormals;
        public GlmSharp.dvec3[] Points => mPoints;
        public GlmSharp.ivec3[] Triangles => mTriangles;
        public GlmSharp.dvec2[] Uvs => mUvs;
    }

    public class TextureData
    {
        public byte[] Image { get; }
        public TextureParameters TextureParameters { get; }
        public string VideoFilePath { get; }

        /// <summary>
        /// VideoFilePath defaults to null, so image-only textures can omit it.
        /// </summary>
        public TextureData(byte[] image, TextureParameters textureParameters, string videoFilePath = null)
        {
            Image = image;
            TextureParameters = textureParameters;
            VideoFilePath = videoFilePath;
        }
    }

    public class TextureParameters
    {
        public double Brightness { get; set; }
        public bool IsInverted { get; set; }
        public bool UseExplicitTransformation { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }

        /// <summary>
        /// Builds a new instance on every access, so a caller that changes the returned object does
        /// not alter what later callers receive. The defaults are brightness 1, a 1×1 size, no
        /// rotation, no inversion and no explicit transformation.
        /// </summary>
        public static TextureParameters Default
        {
            get
            {
                return new TextureParameters()
                {
                    Brightness = 1.0,
                    IsInverted = false,
                    UseExplicitTransformation = false,
                    Width = 1.0, 
                    Height = 1.0,
                    Rotation = 0.0,
                };
            }
        }
    }

    /// <summary>
    /// Fills every MaterialLayer slot with zero or default values. It differs from MaskSource only
    /// in the ToolEventKind it passes.
    /// </summary>
    public class NoneSource : IDetailProvider
    {
        public MaterialLayer GetValue()
        {
            return new MaterialLayer(ToolEventKind.Created, default(ColorValue), 0.0, 0.0, 0.0, default(ImageData), 0.0);
        }
    }

    public class MaskSource : IDetailProvider
    {
        public MaterialLayer GetValue()
        {
            return new MaterialLayer(ToolEventKind.Changed, default(ColorValue), 0.0, 0.0, 0.0, default(ImageData), 0.0);
        }
    }

    public class ImageOpacitySource : IDetailProvider
    {
        public double Opacity { get; set; }
        public byte[] ImageBuffer { get; set; }

        public MaterialLayer GetValue()
        {
            // Opacity goes in the fourth slot and the image in the sixth. ImageBuffer is wrapped
            // in ImageData exactly as set, even when it is null.
            return new MaterialLayer(ToolEventKind.ImageOpacity, default(ColorValue), 0.0, Opacity, 0.0, new ImageData(ImageBuffer), 0.0);
        }
    }

    public class RefractionSource : IDetailProvider
    {
        public byte[] ImageBuffer { get; set; }
        public double Refraction { get; set; }

        public MaterialLayer GetValue()
        {
            // Refraction goes in the fifth slot, the same slot TransmissionSource uses for its own
            // Refraction value.
            return new MaterialLayer(ToolEventKind.Refraction, default(ColorValue), 0.0, 0.0, Refraction, new ImageData(ImageBuffer), 0.0);
        }
    }

    public class ColorSource : IDetailProvider
    {
        public Color Color { get; set; }
        public double Brightness { get; set; }

        public MaterialLayer GetValue()
        {
            // Only the color and the third slot, Brightness, are set. The color is converted from
            // the WPF Color through ColorValue.
            return new MaterialLayer(ToolEventKind.Cancelled, new ColorValue(Color), Brightness, 0.0, 0.0, default(ImageData), 0.0);
        }
    }

    public class TransmissionSource : IDetailProvider
    {
        public double Transmission { get; set; }
        public double Refraction { get; set; }
        public Color Color { get; set; }

        public MaterialLayer GetValue()
        {
            // Transmission lands in the last slot, Refraction in the fifth and Color in the
            // second. The remaining slots stay zero or default.
            return new MaterialLayer(ToolEventKind.Transmission, new ColorValue(Color), 0.0, 0.0, Refraction, default(ImageData), Transmission);
        }
    }

    public class OpacitySource : IDetailProvider
    {
        public double Opacity { get; set; }

        public MaterialLayer GetValue()
        {
            // Uses the same opacity slot as ImageOpacitySource but passes a default ImageData
            // instead of an image.
            return new MaterialLayer(ToolEventKind.Removed, default(ColorValue), 0.0, Opacity, 0.0, default(ImageData), 0.0);
        }
    }

    /// <summary>
    /// Raw bitmap container holding width, height, channel count, channel data type and the pixel
    /// buffer. All values are stored as given and exposed read-only, while the buffer array itself
    /// is shared by reference.
    /// </summary>
    public sealed class Bitmap2
    {
        private readonly int mWidth;
        private readonly int mHeight;
        private readonly int mChannels;
        private readonly ChannelDataType mDataType;
        private readonly byte[] mBuffer;

        public Bitmap2(int width, int height, int channels, ChannelDataType dataType, byte[] buffer)
        {
            mWidth = width;
            mHeight = height;
            mChannels = channels;
            mDataType = dataType;
            mBuffer = buffer;
        }

        public int Width => mWidth;
        public int Height => mHeight;
        public int Channels => mChannels;
        public ChannelDataType DataType => mDataType;
        public byte[] Buffer => mBuffer;
    }
}
