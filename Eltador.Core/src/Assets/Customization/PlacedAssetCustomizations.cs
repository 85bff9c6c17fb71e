/*
 * Stores the material customization of each submesh as a Base64 string of a small binary format.
 * At type initialization, reflection finds the exported structs that implement
 * IMaterialCustomizationData and carry MaterialCustomizationDataAttribute, and records each one's
 * member names and types. Serialize writes a version byte and an entry count, then for each entry
 * its two indices, a type tag and a length-prefixed payload built by
 * SerializeMaterialCustomizationData. Deserialize reads the same layout and rebuilds each struct
 * by reading its members in the order that GetObjectData lists them. It skips the payloads of
 * unknown tags by their length.
 */
using System.Reflection;
using System.Runtime.Serialization;

using System.IO;
using Eltador.Assets.Converter;
using Eltador.FileFormats.AssetFormat;
using Eltador.IO;

using Newtonsoft.Json;

namespace Eltador.Assets.Customization;

/// <summary>
/// The CustomizationType value is both the key of CustomizationDataTypes and the tag byte written
/// for each entry. Two structs with the same value make ToDictionary throw while the static map is
/// being built.
/// </summary>
[AttributeUsage(AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class    MaterialCustomizationDataAttribute :
        Attribute
{
    public  AssetMaterialCustomizationType  CustomizationType   { get; }

    public  MaterialCustomizationDataAttribute(AssetMaterialCustomizationType
            customizationType)
    {
        CustomizationType   = customizationType;
    }
}

/// <summary>
/// Its payload is three Singles written in the order R, G, B, so it takes 12 bytes.
/// </summary>
[MaterialCustomizationData(AssetMaterialCustomizationType.Partial)]
public readonly struct  PlacedAssetPartialMaterial :    IMaterialCustomizationData
{
    public  float   Albedo_R    { get; init; }
    public  float   Albedo_G    { get; init; }
    public  float   Albedo_B    { get; init; }

    /// <summary>
    /// The order of these AddValue calls is the order of the bytes on disk and the order
    /// Deserialize reads them back, so reordering them breaks data already stored.
    /// </summary>
    public  void    GetObjectData(System.Runtime.Serialization.SerializationInfo
            info, System.Runtime.Serialization.StreamingContext context)
    {
        info.AddValue(nameof(Albedo_R), Albedo_R);
        info.AddValue(nameof(Albedo_G), Albedo_G);
        info.AddValue(nameof(Albedo_B), Albedo_B);
    }
}

/// <summary>
/// Its payload is one Int16, so it takes 2 bytes.
/// </summary>
[MaterialCustomizationData(AssetMaterialCustomizationType.Selection)]
public readonly struct  AlternativeMaterial :   IMaterialCustomizationData
{
    public  short   MaterialIndex   { get; init; }

    public  void    GetObjectData(System.Runtime.Serialization.SerializationInfo
            info, System.Runtime.Serialization.StreamingContext context)
    {
        info.AddValue(nameof(MaterialIndex), MaterialIndex);
    }
}

/// <summary>
/// A simple one-off serializer is used for the purpose of storing
/// customizations in the local scene file.
/// </summary>
public readonly struct  PlacedAssetCustomizations
{
    /// <summary>
    /// Version used for the [de]serialized format
    /// </summary>
    private const   int Version = 1;

    /// <summary>
    /// Every GetObjectData call receives this context, with Version as its additional state.
    /// </summary>
    private static readonly StreamingContext    StreamingContext =
            new StreamingContext(StreamingContextStates.File, Version);

    /// <summary>
    /// Default <see cref="IFormatterConverter"/> used when building
    /// <see cref="System.Runtime.Serialization.SerializationInfo"/> instances.
    /// </summary>
    private static readonly IFormatterConverter FormatterConverter =
            new System.Runtime.Serialization.FormatterConverter();

    /// <summary>
    /// Map from customization type to the customization data type and a
    /// factory enumerating its serialized members.
    /// </summary>
    internal static readonly
        IReadOnlyDictionary<AssetMaterialCustomizationType, (Type, Func<
                SerializationInfoEnumerator>)>
            CustomizationDataTypes =
                Assembly.GetExecutingAssembly()
                        .ExportedTypes
                        .Where(t => !t.IsInterface
                                && !t.IsAbstract
                                && typeof(IMaterialCustomizationData).IsAssignableFrom(t)
                                && t.GetCustomAttribute<
                                        MaterialCustomizationDataAttribute>() is
                                   not null)
                        .ToDictionary(
                                t => t.GetCustomAttribute<
                                 MaterialCustomizationDataAttribute>()!
                                .CustomizationType,
                                t => (t, GetSerializationInfoFactory(t)));

    /// <summary>
    /// Map from submesh index to material, should contain entries for all
    /// mesh parts and submesh indices.
    /// </summary>
    public  IReadOnlyDictionary<(short meshPartIndex, short submeshIndex),
            IMaterialCustomizationData> SubmeshMaterials
    {
        get; init;
    }

    /// <summary>
    /// Creates a default instance and records its entries, so only the names and ObjectTypes
    /// matter. The returned delegate is bound to the same info, so each call yields a new
    /// enumerator over those entries. Activator needs a parameterless constructor, which every
    /// struct has.
    /// </summary>
    private static Func<SerializationInfoEnumerator>
            GetSerializationInfoFactory(Type type)
    {
        var                 info    =
                new System.Runtime.Serialization.SerializationInfo(type,
                    FormatterConverter);
        ((IMaterialCustomizationData)Activator.CreateInstance(type)!)
                .GetObjectData(info, StreamingContext);
        return info.GetEnumerator;
    }

    /// <summary>
    /// One AlternativeMaterial entry gives 1 version byte + 4 count bytes + 2 + 2 index bytes + 1
    /// tag byte + 4 length bytes + 2 payload bytes, which is 16 bytes and encodes to 24 Base64
    /// characters.
    /// </summary>
    public static string?    Serialize(PlacedAssetCustomizations
            customizations)
    {
        using var   memoryStream    = new MemoryStream();
        using var   writer          = new BinaryWriter(memoryStream,
                System.Text.Encoding.UTF8, leaveOpen: true);

        writer.Write((byte)Version);
        writer.Write(customizations.SubmeshMaterials.Count);
        foreach (var (submesh, material) in
                customizations.SubmeshMaterials)
        {
            writer.Write(submesh.meshPartIndex);
            writer.Write(submesh.submeshIndex);

            // Single() throws if the runtime type carries no MaterialCustomizationDataAttribute.
            var customizationType    = material.GetType().GetCustomAttributes<
                MaterialCustomizationDataAttribute>().Single().
                CustomizationType;
            writer.Write((byte)customizationType);

            var serializedMaterial  = SerializeMaterialCustomizationData(
                    StreamingContext, material);
            // The length prefix lets Deserialize skip a payload whose tag it does not know, or the
            // unread tail of a shorter struct.
            writer.Write(serializedMaterial.Length);
            writer.Write(serializedMaterial);
        }

        return Convert.ToBase64String(memoryStream.ToArray());
    }

    private static byte[]   SerializeMaterialCustomizationData(
            StreamingContext context, IMaterialCustomizationData data)
    {
        var     info    =
                new System.Runtime.Serialization.SerializationInfo(data.
                GetType(), FormatterConverter);
        data.GetObjectData(info, context);

        using var   memoryStream    = new MemoryStream();
        using var   writer          = new BinaryWriter(memoryStream,
                System.Text.Encoding.UTF8, leaveOpen: true);

        // Writes only the raw value, with no name or type, so the reader must know the member
        // order. Int16, Int32, Single and String are written; object-typed members and any other
        // TypeCode throw.
        void    HandleElement(SerializationEntry element)
        {
            var     value   = element.Value;
            switch (Type.GetTypeCode(element.ObjectType)) {
                case TypeCode.Int16:
                    writer.Write((short)value);
                    break;
                case TypeCode.Int32:
                    writer.Write((int)value);
                    break;
                case TypeCode.Single:
                    writer.Write((float)value);
                    break;
                case TypeCode.String:
                    writer.Write((string)value);
                    break;
                case TypeCode.Object:
                    throw new NotSupportedException("Only integral types " +
                            "may be serialized");
                default:
                    throw new NotImplementedException();
            }
        }

        var enumerator = info.GetEnumerator();
        while (enumerator.MoveNext()) {
            HandleElement(enumerator.Current);
        }

        return memoryStream.ToArray();
    }

    /// <summary>
    /// A null or empty string gives null. Malformed Base64 makes Convert.FromBase64String throw a
    /// FormatException, and any other version byte throws NotSupportedException.
    /// </summary>
    public static PlacedAssetCustomizations?    Deserialize(string source)
    {
        if (String.IsNullOrEmpty(source))
        {
            return null;
        }

        using var   reader  = new BinaryReader(new MemoryStream(Convert.
                FromBase64String(source)));

        var     version  = reader.ReadByte();
        if (version != Version) {
            throw new NotSupportedException(String.Format("{0} version {1} " +
                    "unsupported.", nameof(PlacedAssetCustomizations),
                version));
        }

        var     mapSize     = reader.ReadInt32();
        // A negative count read from corrupt data makes the Dictionary constructor throw, because
        // the count is used as its capacity.
        var     dictionary  = new Dictionary<(short meshPartIndex,
                short submeshIndex), IMaterialCustomizationData>(mapSize);

        for (var i = 0; i != mapSize; ++i) {
            var     meshPartIndex   = reader.ReadInt16();
            var     submeshIndex    = reader.ReadInt16();

            var     type    = (AssetMaterialCustomizationType)reader.
                    ReadByte();
            var     size    = reader.ReadInt32();

            // An unknown tag leaves no entry in the dictionary, so that submesh comes back without
            // a customization.
            if (!CustomizationDataTypes.TryGetValue(type, out var entry)) {
                // Forward compatibility shenannigans
                reader.BaseStream.Seek(size, SeekOrigin.Current);
            } else {
                var     (typeInfo, factory) = entry;

                var             readStart   = reader.BaseStream.Position;
                // The struct is boxed behind the interface, so PropertyInfo.SetValue changes this
                // box, and the box is what gets stored.
                var             customization   = (IMaterialCustomizationData)Activator.
                        CreateInstance(typeInfo)!;
                // Enumerates the member names and ObjectTypes in the same order HandleElement
                // wrote them, so reading follows the writer's byte layout.
                var             properties      = factory.Invoke();
                while (properties.MoveNext()) {
                    // Each serialized entry name is expected to match a property name on the
                    // struct.
                    var propertyInfo    = typeInfo.GetProperty(properties.Current.Name)!;
                    object  value   = Type.GetTypeCode(properties.Current.ObjectType)
                            switch {
                        TypeCode.Int16  => reader.ReadInt16(),
                        TypeCode.Int32  => reader.ReadInt32(),
                        TypeCode.Single => reader.ReadSingle(),
                        TypeCode.String => reader.ReadString(),
                        _               => throw new NotImplementedException(),
                    };
                    propertyInfo.SetValue(customization, value);
                }

                // Bytes consumed minus declared size. If the payload was declared as 4 bytes but
                // only 2 were read, this gives -2 and the stream seeks forward by 2. If it was
                // declared as 2 but 4 were read, this gives +2 and an exception is thrown.
                var     readBytes   = reader.BaseStream.Position - readStart - size;
                if (readBytes < 0) {
                    // Seek forward if property count is lesser
                    reader.BaseStream.Seek(-readBytes, SeekOrigin.Current);
                } else if (readBytes > 0) {
                    // If we read too much, something went extremely wrong
                    throw new System.IO.InvalidDataException(String.Format(
                            "Read {0} too many bytes when deserialising " +
                            "{1}.", readBytes, typeInfo.Name));
                }

                // A repeated index pair overwrites the earlier entry, so the last one read wins.
                dictionary[(meshPartIndex, submeshIndex)] = customization;
            }
        }

        // The result wraps the mutable Dictionary directly as the read-only map.
        return new PlacedAssetCustomizations {
            SubmeshMaterials    = dictionary,
        };
    }
}
