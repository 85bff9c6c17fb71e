/*
 * Encodes CAD remote values into a binary stream and decodes them again, as pairs of extension
 * methods where each reader takes fields in exactly the order its writer put them. Plain values go
 * field by field. Variant types carry an integer tag, and null arrays are marked by a length of
 * -1. Richer objects such as cameras, site locations, custom objects and non-geometry content
 * become length-prefixed JSON strings from one shared serializer, whose binder limits the types a
 * JSON type name may resolve to. Materials use a serializer built per call that sends byte arrays
 * as object references through the remote context. On the read side those arrays fill in
 * background tasks, which must finish before the arrays are used.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Views;
using Eltador.Remote;
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Collections.Immutable;
using DecalPosition = Eltador.Cad.ExportedWorld.DecalPosition;


namespace Eltador.Cad.Remote;

/// <summary>
/// The only state shared across calls is the static JsonSerializer below. Batch material
/// serializers are built fresh for each reader or writer, so they capture that stream's context.
/// </summary>
public static class BinaryReaderWriterExtensions
{
    /// <summary>
    /// Layout is an int count, then for each family a document reference, the family name and the
    /// linked asset Guid. The asset source int follows only when an asset is linked, so entries are
    /// not all the same size.
    /// </summary>
    public static void Write(this RemoteBinaryWriter writer, FamilyWithLinkedAsset[] families)
    {
        writer.Write(families.Length);

        foreach (var family in families)
        {
            writer.WriteReference(family.Family.Document);
            writer.Write(family.Family.Name);

            if (family.LinkedAsset is not null)
            {
                writer.Write(family.LinkedAsset.Id);
                writer.Write((int)family.LinkedAsset.AssetSource);
            }
            else
            {
                // Guid.Empty stands for "no linked asset", and nothing more is written for the
                // entry. ReadFamiliesAsync uses the same sentinel to decide whether a source int
                // follows.
                writer.Write(Guid.Empty);
            }
        }
    }

    /// <summary>
    /// Decodes the layout from Write(FamilyWithLinkedAsset[]). Each document reference is awaited
    /// before the next bytes are read, so entries are resolved one after another in stream order.
    /// </summary>
    public static async Task<FamilyWithLinkedAsset[]> ReadFamiliesAsync(this RemoteBinaryReader reader)
    {
        var length = reader.ReadInt32();
        var families = new FamilyWithLinkedAsset[length];

        for (var i = 0; i < families.Length; ++i)
        {
            var resolvedDocument = await reader.ReadReferenceAsync<ICadDocument>();
            var familyName = reader.ReadString();
            // After an empty Guid, the next bytes already belong to the following family. Reading
            // the source int unconditionally would shift every later field.
            var assetId = reader.ReadGuid();

            AssetReference? linkedAssetReference;

            if (assetId == Guid.Empty)
            {
                linkedAssetReference = null;
            }
            else
            {
                var assetSource = (AssetSourceType)reader.ReadInt32();
                linkedAssetReference = new AssetReference { Id = assetId, AssetSource = assetSource };
            }

            families[i] = new FamilyWithLinkedAsset
            {
                Family = new Family { Document = resolvedDocument, Name = familyName },
                LinkedAsset = linkedAssetReference,
            };
        }

        return families;
    }

    /// <summary>
    /// A leading bool chooses the branch. True is followed by a view reference, false by a document
    /// reference. When a view is present it wins, and the document is not written.
    /// </summary>
    public static void Write(this RemoteBinaryWriter writer, ViewportContext context)
    {
        if (context.View is not null)
        {
            writer.Write(true);
            writer.WriteReference(context.View);
        }
        else
        {
            writer.Write(false);
            writer.WriteReference(context.Document);
        }
    }

    /// <summary>
    /// Mirrors Write(ViewportContext). The flag decides which reference type to resolve and which
    /// factory builds the context.
    /// </summary>
    public static async Task<ViewportContext> ReadViewportContextAsync(this RemoteBinaryReader reader)
    {
        if (reader.ReadBoolean())
        {
            var resolvedView = await reader.ReadReferenceAsync<ICadView>();
            return ViewportContext.CreateFromView(resolvedView);
        }
        else
        {
            var resolvedDocument = await reader.ReadReferenceAsync<ICadDocument>();
            return ViewportContext.CreateFromDocument(resolvedDocument);
        }
    }

    /// <summary>
    /// Shared by the camera, sun position, site location, custom object and content JSON paths.
    /// TypeNameHandling.Objects writes a type name for every object, so polymorphic values come
    /// back as their concrete type. CadBinder limits which types those names may resolve to. Byte
    /// arrays are embedded inline, compressed, rather than sent by reference.
    /// </summary>
    private static readonly JsonSerializer JsonSerializer = new()
    {
        TypeNameHandling = TypeNameHandling.Objects,
        Converters =
        {
            new ByteArrayConverter(),
            new Dmat3Converter(),
            new DquatConverter(),
        },
        SerializationBinder = new CadBinder(),
    };

    /// <summary>
    /// Replaces a raw byte array with a small JSON object holding the original length and the
    /// gzip-compressed bytes as base64. The read side inflates the data back to exactly that
    /// length.
    /// </summary>
    private class ByteArrayConverter : JsonConverter<byte[]>
    {
        private class CompressedByteArray
        {
            public int UncompressedLength { get; init; }
            public string? CompressedData { get; init; }
        }

        public override void WriteJson(JsonWriter writer, byte[]? value, JsonSerializer serializer)
        {
            using var memoryStream = new MemoryStream();

            // leaveOpen keeps memoryStream usable after the gzip stream is disposed. Disposing the
            // gzip stream at the end of this block flushes the final compressed data, so the
            // buffer is read only after the block closes.
            using (var stream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Compress, leaveOpen: true))
            {
                stream.Write(value!, 0, value!.Length);
            }

            var compressedByteArray = new CompressedByteArray
            {
                UncompressedLength = value.Length,
                CompressedData = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length),
            };

            serializer.Serialize(writer, compressedByteArray, typeof(CompressedByteArray));
        }

        public override byte[]? ReadJson(JsonReader reader, Type objectType, byte[]? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null token yields null here and the method returns null.
            var compressedByteArray = serializer.Deserialize<CompressedByteArray>(reader);

            if (compressedByteArray is null)
                return null;

            // A zero length returns an empty array without decoding the base64 or running the
            // decompressor.
            if (compressedByteArray.UncompressedLength == 0)
                return Array.Empty<byte>();

            using var memoryStream = new MemoryStream(Convert.FromBase64String(compressedByteArray.CompressedData!), writable: false);
            using var gzipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress);
            // The stored UncompressedLength decides how many bytes are taken from the
            // decompressor. For example, a 4096-byte array is compressed on write and read back as
            // exactly 4096 bytes.
            return gzipStream.ReadBytesExact(compressedByteArray.UncompressedLength);
        }
    }

    /// <summary>
    /// Wraps a reader together with a reference-aware serializer, so many materials can be read
    /// with one serializer instance. Each material arrives as its own JSON string. Byte arrays
    /// inside it may still be filling in background tasks registered on the reader.
    /// </summary>
    public readonly struct BatchMaterialReader
    {
        private readonly RemoteBinaryReader _reader;
        private readonly JsonSerializer _serializer;

        public BatchMaterialReader(RemoteBinaryReader reader, JsonSerializer serializer)
        {
            _reader = reader;
            _serializer = serializer;
        }

        public Material ReadMaterial()
        {
            // BinaryReader.ReadString consumes one length-prefixed string, which is parsed as a
            // complete JSON document for a single material.
            using var jsonReader = new JsonTextReader(new StringReader(_reader.ReadString()));
            return _serializer.Deserialize<Material>(jsonReader)!;
        }

        /// <summary>
        /// Main material first, then alternative. This matches
        /// BatchMaterialWriter.Write(WorldGraphMaterial), and swapping either side would exchange
        /// the two materials.
        /// </summary>
        public WorldGraphMaterial ReadWorldGraphMaterial()
        {
            var mainMaterial = ReadMaterial();
            var alternativeMaterial = ReadMaterial();
            return new WorldGraphMaterial
            {
                MainMaterial = mainMaterial,
                AlternativeMaterial = alternativeMaterial,
            };
        }
    }

    /// <summary>
    /// Writer-side counterpart of BatchMaterialReader. Each material becomes one JSON string, and
    /// any byte arrays inside it go out as object references rather than inline bytes.
    /// </summary>
    public readonly struct BatchMaterialWriter
    {
        private readonly RemoteBinaryWriter _writer;
        private readonly JsonSerializer _serializer;

        public BatchMaterialWriter(RemoteBinaryWriter writer, JsonSerializer serializer)
        {
            _writer = writer;
            _serializer = serializer;
        }

        public void Write(Material material)
        {
            using var stringWriter = new StringWriter();
            using var jsonWriter = new JsonTextWriter(stringWriter);
            // The serializer's converters replace byte arrays with id and length pairs while this
            // JSON is produced.
            _serializer.Serialize(jsonWriter, material, typeof(Material));
            var serialized = stringWriter.ToString();

            // The JSON text is written as one length-prefixed string, which ReadMaterial consumes
            // with a single ReadString.
            _writer.Write(serialized);
        }

        public void Write(WorldGraphMaterial material)
        {
            Write(material.MainMaterial);
            Write(material.AlternativeMaterial);
        }
    }

    /// <summary>
    /// Serializes byte arrays as an object id plus length, obtained from the writer's remote
    /// context, instead of the bytes themselves. On read, the id is resolved through the reader's
    /// context, which allocates the array at once and fills it in a background task.
    /// </summary>
    private class ByteArrayReferenceConverter : JsonConverter<byte[]>
    {
        private class ByteArrayReference
        {
            public long ObjectId { get; init; }
            public int Length { get; init; }
        }

        public required RemoteBinaryReader Reader { get; init; }
        public required RemoteBinaryWriter Writer { get; init; }

        public override void WriteJson(JsonWriter writer, byte[]? value, JsonSerializer serializer)
        {
            // The id comes from the writer context for this exact array instance. The reading side
            // uses it to request the contents.
            var objectId = Writer.Context.GetObjectId(value);

            var byteArrayReference = new ByteArrayReference
            {
                ObjectId = objectId.Value,
                Length = value!.Length,
            };

            serializer.Serialize(writer, byteArrayReference, typeof(ByteArrayReference));
            // The array is passed to the writer's KeepAlive only after its reference has been
            // serialized into the JSON.
            Writer.KeepAlive(value);
        }

        public override byte[]? ReadJson(JsonReader reader, Type objectType, byte[]? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var byteArrayReference = serializer.Deserialize<ByteArrayReference>(reader);

            if (byteArrayReference is null)
            {
                // A JSON null reference yields null without touching the reader context.
                return null;
            }

            // The stored id is wrapped with ObjectId.WrittenByOtherProcess because it was assigned
            // by the writing side.
            var objectId = ObjectId.WrittenByOtherProcess(byteArrayReference.ObjectId);
            // The returned array already has the recorded length, but its contents arrive through
            // readTask. It must not be relied on until the reader's background tasks complete.
            var (array, readTask) = Reader.Context.GetArrayInBackground<byte>(objectId, byteArrayReference.Length);
            // Registering the task lets callers such as ReadMaterialAsync wait for every pending
            // array with WaitForBackgroundTasksAsync.
            Reader.AddBackgroundTask(readTask);
            return array;
        }
    }

    /// <summary>
    /// Builds a serializer with the same settings as the static one, except that byte arrays go by
    /// reference. A reader-side batch only deserializes and so only uses Reader. A writer-side
    /// batch only serializes and so only uses Writer, which is why one of the two may be null.
    /// </summary>
    private static JsonSerializer CreateSerializerWithContext(RemoteBinaryReader? reader, RemoteBinaryWriter? writer)
    {
        return new JsonSerializer
        {
            TypeNameHandling = TypeNameHandling.Objects,
            Converters =
            {
                new ByteArrayReferenceConverter
                {
                    // The null-forgiving operators satisfy the required init properties when one
                    // side is absent.
                    Reader = reader!,
                    Writer = writer!,
                },
                new Dmat3Converter(),
                new DquatConverter(),
            },
            SerializationBinder = new CadBinder(),
        };
    }

    /// <summary>
    /// Writes a dmat3 as a flat JSON array of its nine elements in enumeration order. The read side
    /// passes the first nine array entries to the constructor in that same order, so the matrix
    /// round-trips.
    /// </summary>
    private class Dmat3Converter : JsonConverter<dmat3>
    {
        public override void WriteJson(JsonWriter writer, dmat3 value, JsonSerializer serializer)
        {
            writer.WriteStartArray();

            foreach (var element in value)
                writer.WriteValue(element);

            writer.WriteEndArray();
        }

        public override dmat3 ReadJson(JsonReader reader, Type objectType, dmat3 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var array = JArray.Load(reader);
            // Only indices 0 to 8 are read, so extra entries are ignored. An array shorter than
            // nine makes the JArray indexer throw.
            var values = Enumerable.Range(0, 9).Select(i => (double)array[i]).ToArray();
            return new dmat3(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8]);
        }
    }

    /// <summary>
    /// Same scheme as Dmat3Converter, but with the four quaternion components.
    /// </summary>
    private class DquatConverter : JsonConverter<dquat>
    {
        public override void WriteJson(JsonWriter writer, dquat value, JsonSerializer serializer)
        {
            writer.WriteStartArray();

            foreach (var element in value)
                writer.WriteValue(element);

            writer.WriteEndArray();
        }

        public override dquat ReadJson(JsonReader reader, Type objectType, dquat existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var array = JArray.Load(reader);
            // Components are handed to the dquat constructor in the order they were enumerated on
            // write.
            var values = Enumerable.Range(0, 4).Select(i => (double)array[i]).ToArray();
            return new dquat(values[0], values[1], values[2], values[3]);
        }
    }

    /// <summary>
    /// Resolves JSON type names and rejects any type whose assembly, or whose element or generic
    /// argument assemblies, is not on the permitted list. Writing uses the default binder
    /// unchanged.
    /// </summary>
    private class CadBinder : ISerializationBinder
    {
        private static readonly ISerializationBinder DefaultBinder = new DefaultSerializationBinder();
        /// <summary>
        /// The simple assembly name is compared on read, so the full assembly-qualified name in the
        /// JSON does not need to match.
        /// </summary>
        private static readonly string CadAbstractionsName = typeof(ICad).Assembly.GetName().Name!;

        /// <summary>
        /// Type resolution is limited to these assemblies: the ICad abstractions, this assembly,
        /// the core library, GlmSharp, and System.Collections.Immutable.
        /// </summary>
        private static readonly Assembly[] PermittedAssemblies =
        {
            typeof(ICad).Assembly,
            typeof(BinaryReaderWriterExtensions).Assembly,
            typeof(object).Assembly,
            typeof(dvec3).Assembly,
            typeof(ImmutableArray).Assembly,
        };

        public Type BindToType(string? assemblyName, string typeName)
        {
            Type type;

            if (assemblyName == CadAbstractionsName)
            {
                // Looks up the type directly in the loaded ICad assembly. An unknown type name
                // makes GetType return null.
                type = typeof(ICad).Assembly.GetType(typeName)!;
            }
            else
            {
                type = DefaultBinder.BindToType(assemblyName, typeName);
            }

            // A null type skips the permission check and is returned as null.
            if (type is not null && !IsPermitted(type))
            {
                throw new JsonSerializationException($"Type '{typeName}' is not permitted in this stream.");
            }

            return type!;
        }

        /// <summary>
        /// Recurses into the parts of a type. Arrays and other element types are judged by their
        /// element type, and a closed generic needs both its definition and every argument
        /// permitted. For example, Dictionary&lt;string, dvec3&gt; passes: the definition and
        /// string are in the core library, and dvec3 is in the GlmSharp assembly. A generic whose
        /// definition is permitted fails if any argument comes from an unlisted assembly.
        /// </summary>
        private static bool IsPermitted(Type type)
        {
            if (type.HasElementType)
                return IsPermitted(type.GetElementType()!);

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsPermitted(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsPermitted);

            return PermittedAssemblies.Contains(type.Assembly);
        }

        public void BindToName(Type serializedType, out string? assemblyName, out string typeName)
        {
            // Standard assembly-qualified names are written, and BindToType on the other side
            // accepts them.
            DefaultBinder.BindToName(serializedType, out assemblyName, out typeName);
        }
    }

    /// <summary>
    /// The camera is written as a length-prefixed JSON string from the shared serializer.
    /// ReadCamera parses the same string back.
    /// </summary>
    public static void Write(this BinaryWriter writer, Camera camera)
    {
        using var stringWriter = new StringWriter();
        using var jsonWriter = new JsonTextWriter(stringWriter);
        JsonSerializer.Serialize(jsonWriter, camera, typeof(Camera));
        var serialized = stringWriter.ToString();
        writer.Write(serialized);
    }

    public static Camera ReadCamera(this BinaryReader reader)
    {
        using var jsonReader = new JsonTextReader(new StringReader(reader.ReadString()));
        return JsonSerializer.Deserialize<Camera>(jsonReader)!;
    }

    public static void Write(this BinaryWriter writer, SunPosition sunPosition)
    {
        using var stringWriter = new StringWriter();
        using var jsonWriter = new JsonTextWriter(stringWriter);
        JsonSerializer.Serialize(jsonWriter, sunPosition, typeof(Camera));
        var serialized = stringWriter.ToString();
        writer.Write(serialized);
    }

    /// <summary>
    /// Reads one JSON string and deserializes it as SunPosition through the shared serializer and
    /// binder.
    /// </summary>
    public static SunPosition ReadSunPosition(this BinaryReader reader)
    {
        using var jsonReader = new JsonTextReader(new StringReader(reader.ReadString()));
        return JsonSerializer.Deserialize<SunPosition>(jsonReader)!;
    }

    /// <summary>
    /// A leading bool says whether section planes follow. False returns null and reads nothing
    /// more.
    /// </summary>
    public static GlobalSectionPlanes? ReadGlobalSectionPlanes(this BinaryReader reader)
    {
        var hasSectionPlanes = reader.ReadBoolean();

        if (!hasSectionPlanes)
        {
            return null;
        }

        var sectionPlanes = reader.ReadSectionPlanes();

        return new GlobalSectionPlanes
        {
            SectionPlanes = sectionPlanes,
        };
    }

    /// <summary>
    /// A null value writes only false. Otherwise true is written, followed by the plane list in the
    /// Write(dvec4[]) layout.
    /// </summary>
    public static void Write(this BinaryWriter writer, GlobalSectionPlanes? globalSectionPlanes)
    {
        if (globalSectionPlanes is null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            writer.Write(globalSectionPlanes.SectionPlanes);
        }
    }

    /// <summary>
    /// The flag is true when the view uses global planes. In that case no plane list follows, and
    /// the shared NoAssociatedSectionPlanes value is returned.
    /// </summary>
    public static ViewSectionPlanes ReadViewSectionPlanes(this BinaryReader reader)
    {
        var useGlobalSectionPlanes = reader.ReadBoolean();

        if (useGlobalSectionPlanes)
        {
            return ViewSectionPlanes.NoAssociatedSectionPlanes;
        }

        var sectionPlanes = reader.ReadSectionPlanes();
        return ViewSectionPlanes.CreateFromSectionPlanes(sectionPlanes);
    }

    /// <summary>
    /// A plane list is written only when global planes are not used, matching the branch in
    /// ReadViewSectionPlanes.
    /// </summary>
    public static void Write(this BinaryWriter writer, ViewSectionPlanes viewSectionPlanes)
    {
        var useGlobalSectionPlanes = viewSectionPlanes.UseGlobalSectionPlanes;
        writer.Write(useGlobalSectionPlanes);

        if (!useGlobalSectionPlanes)
        {
            writer.Write(viewSectionPlanes.SectionPlanes);
        }
    }

    /// <summary>
    /// Layout is an int count, then each plane as a dvec4. An empty array writes only a count of 0.
    /// </summary>
    public static void Write(this BinaryWriter writer, dvec4[] sectionPlanes)
    {
        writer.Write(sectionPlanes.Length);

        foreach (var sectionPlane in sectionPlanes)
        {
            writer.Write(sectionPlane);
        }
    }

    /// <summary>
    /// The count from the stream sizes the array. A count of 0 returns an empty array.
    /// </summary>
    public static dvec4[] ReadSectionPlanes(this BinaryReader reader)
    {
        var sectionPlaneCount = reader.ReadInt32();
        var sectionPlanes = new dvec4[sectionPlaneCount];

        for (var n = 0; n < sectionPlaneCount; ++n)
        {
            var sectionPlane = reader.ReadDvec4();
            sectionPlanes[n] = sectionPlane;
        }

        return sectionPlanes;
    }

    /// <summary>
    /// The site location is written as a length-prefixed JSON string from the shared serializer, so
    /// its concrete type and nested objects keep their type names.
    /// </summary>
    public static void Write(this BinaryWriter writer, SiteLocation siteLocation)
    {
        using var stringWriter = new StringWriter();
        using var jsonWriter = new JsonTextWriter(stringWriter);
        JsonSerializer.Serialize(jsonWriter, siteLocation, typeof(SiteLocation));
        var serialized = stringWriter.ToString();
        writer.Write(serialized);
    }

    public static SiteLocation ReadSiteLocation(this BinaryReader reader)
    {
        using var jsonReader = new JsonTextReader(new StringReader(reader.ReadString()));
        return JsonSerializer.Deserialize<SiteLocation>(jsonReader)!;
    }

    /// <summary>
    /// Uses the same JSON string scheme as site locations. ReadCustomObject deserializes it as
    /// CustomObject.
    /// </summary>
    public static void Write(this BinaryWriter writer, CustomObject customObject)
    {
        using var stringWriter = new StringWriter();
        using var jsonWriter = new JsonTextWriter(stringWriter);
        JsonSerializer.Serialize(jsonWriter, customObject, typeof(CustomObject));
        var serialized = stringWriter.ToString();
        writer.Write(serialized);
    }

    public static CustomObject ReadCustomObject(this BinaryReader reader)
    {
        using var jsonReader = new JsonTextReader(new StringReader(reader.ReadString()));
        return JsonSerializer.Deserialize<CustomObject>(jsonReader)!;
    }

    /// <summary>
    /// Tag 0 is create, with the asset, transformation and options string. Tag 1 is delete, with
    /// the instance id as an int. Tag 2 is modify, with the id, transformation and options string.
    /// Any other operation type throws before anything is written.
    /// </summary>
    public static void Write(this BinaryWriter writer, ICadAssetOperation operation)
    {
        switch (operation)
        {
            case CreateOperation create:
                writer.Write(0);
                writer.Write(create.Asset);
                writer.Write(create.Transformation);
                // A null options string is written as empty, so the reader gets an empty string
                // back rather than null.
                writer.Write(create.ParametricOptionsData ?? string.Empty);
                break;

            case DeleteOperation delete:
                writer.Write(1);
                writer.Write((int)delete.AssetInstanceId);
                break;

            case ModifyOperation modify:
                writer.Write(2);
                writer.Write((int)modify.AssetInstanceId);
                writer.Write(modify.Transformation);
                writer.Write(modify.ParametricOptionsData ?? string.Empty);
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(operation));
        }
    }

    /// <summary>
    /// Dispatches on the tag written by Write(ICadAssetOperation) and reads that case's fields in
    /// the same order. An unknown tag throws SerializationException.
    /// </summary>
    public static ICadAssetOperation ReadAssetOperation(this BinaryReader reader)
    {
        var type = reader.ReadInt32();

        switch (type)
        {
            case 0:
                {
                    var asset = reader.ReadPlaceableAsset();
                    var transformation = reader.ReadDmat4();
                    var parametricOptionsData = reader.ReadString();

                    return new CreateOperation
                    {
                        Asset = asset,
                        Transformation = transformation,
                        ParametricOptionsData = parametricOptionsData,
                    };
                }

            case 1:
                {
                    // The int written from the instance id is wrapped back into
                    // FlatWorldContentInstanceId.
                    var id = new FlatWorldContentInstanceId(reader.ReadInt32());
                    return new DeleteOperation { AssetInstanceId = id };
                }

            case 2:
                {
                    var id = new FlatWorldContentInstanceId(reader.ReadInt32());
                    var transformation = reader.ReadDmat4();
                    var parametricOptionsData = reader.ReadString();

                    return new ModifyOperation
                    {
                        AssetInstanceId = id,
                        Transformation = transformation,
                        ParametricOptionsData = parametricOptionsData,
                    };
                }

            default:
                throw new SerializationException($"Invalid operation type: {type}");
        }
    }

    /// <summary>
    /// A leading bool gives the outcome. Success carries nothing more, while failure is followed by
    /// an exception that is read asynchronously.
    /// </summary>
    public static async Task<AssetOperationResult> ReadAssetOperationResultAsync(this RemoteBinaryReader reader)
    {
        var wasSuccess = reader.ReadBoolean();

        if (wasSuccess)
        {
            return AssetOperationResult.Success;
        }
        else
        {
            var exception = await reader.ReadExceptionAsync();
            return AssetOperationResult.Exception(exception);
        }
    }

    /// <summary>
    /// Error is written only when WasSuccessful is false, matching the single bool check on the
    /// read side.
    /// </summary>
    public static void Write(this RemoteBinaryWriter writer, AssetOperationResult result)
    {
        writer.Write(result.WasSuccessful);

        if (!result.WasSuccessful)
        {
            writer.Write(result.Error!);
        }
    }

    /// <summary>
    /// The common fields come first: name, group name (null written as empty), and unit as an int.
    /// Then a type tag and the typed value follow: 0 for int, 1 for double, 2 for bool, 3 for
    /// string (null written as empty) and 4 for Guid.
    /// </summary>
    public static void Write(this BinaryWriter writer, BimInfo bimInfo)
    {
        writer.Write(bimInfo.Name);
        writer.Write(bimInfo.GroupName ?? String.Empty);
        writer.Write((int)bimInfo.Unit);

        if (bimInfo is BimInfo<int> asInteger)
        {
            writer.Write(0);
            writer.Write(asInteger.TypedValue);
        }
        else if (bimInfo is BimInfo<double> asDouble)
        {
            writer.Write(1);
            writer.Write(asDouble.TypedValue);
        }
        else if (bimInfo is BimInfo<bool> asBoolean)
        {
            writer.Write(2);
            writer.Write(asBoolean.TypedValue);
        }
        else if (bimInfo is BimInfo<string> asString)
        {
            writer.Write(3);
            writer.Write(asString.TypedValue ?? string.Empty);
        }
        else if (bimInfo is BimInfo<Guid> asGuid)
        {
            writer.Write(4);
            writer.Write(asGuid.TypedValue);
        }
    }

    /// <summary>
    /// The common fields are read first, then the tag picks the generic type and how the value is
    /// read. An unknown tag throws SerializationException. A group name written from null comes
    /// back as an empty string.
    /// </summary>
    public static BimInfo ReadBimInfo(this BinaryReader reader)
    {
        var name = reader.ReadString();
        var groupName = reader.ReadString();
        var unit = (BimInfoUnit)reader.ReadInt32();
        var type = reader.ReadInt32();

        switch (type)
        {
            case 0:
                return new BimInfo<int> { Name = name, GroupName = groupName, Unit = unit, TypedValue = reader.ReadInt32() };
            case 1:
                return new BimInfo<double> { Name = name, GroupName = groupName, Unit = unit, TypedValue = reader.ReadDouble() };
            case 2:
                return new BimInfo<bool> { Name = name, GroupName = groupName, Unit = unit, TypedValue = reader.ReadBoolean() };
            case 3:
                return new BimInfo<string> { Name = name, GroupName = groupName, Unit = unit, TypedValue = reader.ReadString() };
            case 4:
                return new BimInfo<Guid> { Name = name, GroupName = groupName, Unit = unit, TypedValue = reader.ReadGuid() };

            default:
                throw new SerializationException($"Invalid bim info type: {type}");
        }
    }

    /// <summary>
    /// Writes three sections in a fixed order: materials, contents, instances. Each section is a
    /// count followed by int key and value pairs. One batch writer serves every material, so its
    /// serializer is built once for the whole snapshot.
    /// </summary>
    public static void Write(this RemoteBinaryWriter writer, FlatWorldSnapshot world)
    {
        var materialWriter = writer.StartBatchMaterialOperations();

        writer.Write(world.Materials.Count);
        foreach (var (id, material) in world.Materials)
        {
            writer.Write((int)id);
            // The material goes through the batch writer, so its byte arrays are sent as
            // references rather than inline.
            materialWriter.Write(material);
        }

        writer.Write(world.Contents.Count);
        foreach (var (key, content) in world.Contents)
        {
            writer.Write((int)key);
            writer.Write(content);
        }

        writer.Write(world.Instances.Count);
        foreach (var (key, instance) in world.Instances)
        {
            writer.Write((int)key);
            writer.Write(instance);
        }
    }

    /// <summary>
    /// Reads the three sections in the order Write(FlatWorldSnapshot) wrote them, using immutable
    /// dictionary builders. A duplicate key in a section is assigned through the indexer, so the
    /// later entry replaces the earlier one rather than throwing.
    /// </summary>
    public static FlatWorldSnapshot ReadWorld(this RemoteBinaryReader reader)
    {
        // Byte arrays inside these materials may still be filling in background tasks. ReadWorld
        // itself does not wait for them.
        var materialReader = reader.StartBatchMaterialOperations();
        var materials = ImmutableDictionary.CreateBuilder<FlatWorldMaterialId, WorldGraphMaterial>();
        {
            var materialsCount = reader.ReadInt32();
            for (var n = 0; n < materialsCount; ++n)
            {
                var materialId = new FlatWorldMaterialId(reader.ReadInt32());
                var material = materialReader.ReadWorldGraphMaterial();
                materials[materialId] = material;
            }
        }

        var contents = ImmutableDictionary.CreateBuilder<FlatWorldContentId, ExportedModelContent>();
        {
            var contentCount = reader.ReadInt32();
            for (var n = 0; n < contentCount; ++n)
            {
                var contentId = new FlatWorldContentId(reader.ReadInt32());
                var content = reader.ReadContent();
                contents[contentId] = content;
            }
        }

        var instances = ImmutableDictionary.CreateBuilder<FlatWorldContentInstanceId, FlatWorldContentInstance>();
        {
            var instanceCount = reader.ReadInt32();
            for (var n = 0; n < instanceCount; ++n)
            {
                var instanceId = new FlatWorldContentInstanceId(reader.ReadInt32());
                var instance = reader.ReadInstance();
                instances[instanceId] = instance;
            }
        }

        return new FlatWorldSnapshot
        {
            Materials = materials.ToImmutable(),
            Contents = contents.ToImmutable(),
            Instances = instances.ToImmutable(),
        };
    }

    /// <summary>
    /// The removed material, content and instance id arrays go first as blittable arrays, followed
    /// by the full snapshot encoding of NewSnapshot. ReadWorldDelta reads them in the same order.
    /// </summary>
    public static void Write(this RemoteBinaryWriter writer, FlatWorldDelta delta)
    {
        writer.WriteBlittable(delta.RemovedMaterials);
        writer.WriteBlittable(delta.RemovedContents);
        writer.WriteBlittable(delta.RemovedInstances);

        writer.Write(delta.NewSnapshot);
    }

    public static FlatWorldDelta ReadWorldDelta(this RemoteBinaryReader reader)
    {
        // The type arguments must match the id types written by Write(FlatWorldDelta), or the
        // element sizes would not line up.
        var removedMaterials = reader.ReadBlittable<FlatWorldMaterialId>();
        var removedContents = reader.ReadBlittable<FlatWorldContentId>();
        var removedInstances = reader.ReadBlittable<FlatWorldContentInstanceId>();

        var newSnapshot = reader.ReadWorld();

        return new FlatWorldDelta
        {
            RemovedMaterials = removedMaterials,
            RemovedContents = removedContents,
            RemovedInstances = removedInstances,
            NewSnapshot = newSnapshot,
        };
    }

    /// <summary>
    /// Tag 0 means null. Tag 1 means FlatWorldGeometry in a binary face-by-face layout. Tag 2
    /// covers any other content type, written as JSON with its type name, so ReadContent can
    /// rebuild the concrete subtype.
    /// </summary>
    public static void Write(this BinaryWriter writer, ExportedModelContent? content)
    {
        switch (content)
        {
            case null:
                writer.Write(0);
                break;

            case FlatWorldGeometry geometry:
                writer.Write(1);
                {
                    // For geometry, the billboard configuration comes first, then the face count,
                    // then for each face five blittable arrays, two material ids and the decals.
                    writer.Write((int)geometry.BillboardConfiguration);
                    var facesCount = geometry.Faces.Length;
                    writer.Write(facesCount);

                    foreach (var face in geometry.Faces)
                    {
                        writer.WriteBlittable(face.TriangleIndices);
                        writer.WriteBlittable(face.Points);
                        writer.WriteBlittable(face.Normals);
                        writer.WriteBlittable(face.UvsFront);
                        writer.WriteBlittable(face.UvsBack);
                        writer.Write((int)face.MaterialFront);
                        writer.Write((int)face.MaterialBack);
                        // Decals use the -1 sentinel for null, so a face without a decal array
                        // still round-trips.
                        writer.Write(face.Decals);
                    }
                }
                break;

            default:
                writer.Write(2);
                using (var stringWriter = new StringWriter())
                using (var jsonWriter = new JsonTextWriter(stringWriter))
                {
                    // TypeNameHandling.Objects stores the concrete subtype name. On read,
                    // CadBinder must permit that type or deserialization throws.
                    JsonSerializer.Serialize(jsonWriter, content, typeof(ExportedModelContent));
                    var serialized = stringWriter.ToString();
                    writer.Write(serialized);
                    break;
                }
        }
    }

    /// <summary>
    /// Decodes the tag written by Write(ExportedModelContent?). Geometry faces are read in exactly
    /// the order their arrays and ids were written. An unknown tag throws SerializationException.
    /// </summary>
    public static ExportedModelContent? ReadContent(this BinaryReader reader)
    {
        var contentType = reader.ReadInt32();
        switch (contentType)
        {
            case 0:
                return null;

            case 1:
                {
                    var billboardConfiguration = (BillboardConfiguration)reader.ReadInt32();

                    var faceCount = reader.ReadInt32();
                    // The array is sized from the stream's face count, and each slot is filled in
                    // order.
                    var faces = new FlatWorldFace[faceCount];
                    for (var i = 0; i < faceCount; ++i)
                    {
                        var triangleIndices = reader.ReadBlittable<int>();
                        var points = reader.ReadBlittable<vec3>();
                        var normals = reader.ReadBlittable<vec3>();
                        var uvsFront = reader.ReadBlittable<vec2>();
                        var uvsBack = reader.ReadBlittable<vec2>();
                        var materialFront = new FlatWorldMaterialId(reader.ReadInt32());
                        var materialBack = new FlatWorldMaterialId(reader.ReadInt32());
                        var decals = reader.ReadDecals();

                        FlatWorldFace face = new()
                        {
                            TriangleIndices = triangleIndices,
                            Points = points,
                            Normals = normals,
                            UvsFront = uvsFront,
                            UvsBack = uvsBack,
                            MaterialFront = materialFront,
                            MaterialBack = materialBack,
                            Decals = decals,
                        };
                        faces[i] = face;
                    }

                    return new FlatWorldGeometry
                    {
                        BillboardConfiguration = billboardConfiguration,
                        Faces = faces,
                    };
                }

            case 2:
                using (var jsonReader = new JsonTextReader(new StringReader(reader.ReadString())))
                {
                    // The JSON is deserialized as ExportedModelContent, and its stored type name
                    // decides the actual subtype.
                    return JsonSerializer.Deserialize<ExportedModelContent>(jsonReader)!;
                }

            default:
                throw new SerializationException($"Invalid content type: {contentType}");
        }
    }

    /// <summary>
    /// Null is written as -1. Otherwise the length is written, then for each decal its material id
    /// as an int and its four corner UVs.
    /// </summary>
    public static void Write(this BinaryWriter writer, FlatWorldDecal[]? decals)
    {
        if (decals is null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(decals.Length);
            foreach (var decal in decals)
            {
                writer.Write((int)decal.Material);
                writer.Write(decal.Position);
            }
        }
    }

    /// <summary>
    /// A length of -1 returns null, and a length of 0 returns an empty array, so the two cases stay
    /// distinct.
    /// </summary>
    public static FlatWorldDecal[]? ReadDecals(this BinaryReader reader)
    {
        var decalsLength = reader.ReadInt32();

        if (decalsLength == -1)
        {
            return null;
        }

        var decals = new FlatWorldDecal[decalsLength];

        for (var i = 0; i < decalsLength; i++)
        {
            var mat = new FlatWorldMaterialId(reader.ReadInt32());
            var pos = reader.ReadDecalPosition();
            decals[i] = new FlatWorldDecal() { Material = mat, Position = pos };
        }

        return decals;
    }

    /// <summary>
    /// Corner order is top-left, top-right, bottom-left, bottom-right, and ReadDecalPosition reads
    /// them in the same order.
    /// </summary>
    public static void Write(this BinaryWriter writer, DecalPosition pos)
    {
        writer.Write(pos.TopLeftUv);
        writer.Write(pos.TopRightUv);
        writer.Write(pos.BottomLeftUv);
        writer.Write(pos.BottomRightUv);
    }

    public static DecalPosition ReadDecalPosition(this BinaryReader reader)
    {
        var topLeft = reader.ReadVec2();
        var topRight = reader.ReadVec2();
        var bottomLeft = reader.ReadVec2();
        var bottomRight = reader.ReadVec2();

        return new DecalPosition
        {
            TopLeftUv = topLeft,
            TopRightUv = topRight,
            BottomLeftUv = bottomLeft,
            BottomRightUv = bottomRight,
        };
    }

    /// <summary>
    /// Writes eleven fields in a fixed order. ReadInstance must read them in that same order, since
    /// the stream carries no field names. The two string arrays use the -1 null sentinel.
    /// </summary>
    public static void Write(this BinaryWriter writer, FlatWorldContentInstance instance)
    {
        writer.Write(instance.PersistentId);
        writer.Write(instance.SceneHierarchyPath);
        writer.Write((int)instance.Group);
        writer.Write((int)instance.Content);
        writer.Write(instance.Transformation);
        writer.Write((int)instance.FrontMaterial);
        writer.Write((int)instance.BackMaterial);
        writer.WriteNullable(instance.LayerName);
        writer.Write(instance.IsReadonly);
        writer.Write((int)instance.FamilyClass);
        writer.Write(instance.AssetParametricOptionsData);
    }

    public static FlatWorldContentInstance ReadInstance(this BinaryReader reader)
    {
        // Persistent id and scene hierarchy path come back as null when -1 was written, and as
        // arrays otherwise.
        var persistentId = reader.ReadStrings();
        var sceneHierarchyPath = reader.ReadStrings();
        var group = new FlatWorldAssetGroupId(reader.ReadInt32());
        var content = new FlatWorldContentId(reader.ReadInt32());
        var transformation = reader.ReadDmat4();
        var frontMaterial = new FlatWorldMaterialId(reader.ReadInt32());
        var backMaterial = new FlatWorldMaterialId(reader.ReadInt32());
        var layerName = reader.ReadNullableString();
        var isReadonly = reader.ReadBoolean();
        var familyClass = (FamilyClass)reader.ReadInt32();
        var assetParametricOptionsData = reader.ReadString();

        return new FlatWorldContentInstance
        {
            PersistentId = persistentId,
            SceneHierarchyPath = sceneHierarchyPath,
            Group = group,
            Content = content,
            Transformation = transformation,
            FrontMaterial = frontMaterial,
            BackMaterial = backMaterial,
            LayerName = layerName,
            IsReadonly = isReadonly,
            FamilyClass = familyClass,
            AssetParametricOptionsData = assetParametricOptionsData,
        };
    }

    /// <summary>
    /// A bool presence flag comes first. The string follows only when the flag is true, so null and
    /// empty strings stay distinct.
    /// </summary>
    public static void WriteNullableString(this BinaryWriter writer, string? content)
    {
        var written = content is not null;
        writer.Write(written);

        if (written)
        {
            writer.Write(content);
        }
    }

    /// <summary>
    /// A false flag returns null without reading further. True is followed by one length-prefixed
    /// string.
    /// </summary>
    public static string? ReadNullableString(this BinaryReader reader)
    {
        if (!reader.ReadBoolean())
        {
            return null;
        }

        return reader.ReadString();
    }

    /// <summary>
    /// Null arrays are written as -1. Otherwise the length is followed by each entry in order.
    /// </summary>
    public static void Write(this BinaryWriter writer, string?[]? strings)
    {
        if (strings is null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(strings.Length);

            foreach (var entry in strings)
            {
                writer.Write(entry!);
            }
        }
    }

    public static string?[]? ReadStrings(this BinaryReader reader)
    {
        var length = reader.ReadInt32();

        if (length == -1)
        {
            return null;
        }

        // The array is sized from the stream length and filled with one ReadString per slot.
        var strings = new string[length];
        for (var i = 0; i < length; ++i)
        {
            strings[i] = reader.ReadString();
        }

        return strings;
    }

    /// <summary>
    /// The Guid comes first, then the scope string, matching ReadDataObjectIdentifier.
    /// </summary>
    public static void Write(this BinaryWriter writer, DataObjectIdentifier identifier)
    {
        writer.Write(identifier.Id);
        writer.Write(identifier.Scope);
    }

    public static DataObjectIdentifier ReadDataObjectIdentifier(this BinaryReader reader)
    {
        var id = reader.ReadGuid();
        var scope = reader.ReadString();
        return new DataObjectIdentifier(id, scope);
    }

    /// <summary>
    /// The identifier is written in its own layout, then the data string. ReadDataObject reads them
    /// back in that order.
    /// </summary>
    public static void Write(this BinaryWriter writer, DataObject dataObject)
    {
        writer.Write(dataObject.Identifier);
        writer.Write(dataObject.Data);
    }

    public static DataObject ReadDataObject(this BinaryReader reader)
    {
        var identifier = reader.ReadDataObjectIdentifier();
        var data = reader.ReadString();
        return new DataObject(identifier, data);
    }

    /// <summary>
    /// Null is written as -1 with no entries. Otherwise the length is followed by each object in
    /// the Write(DataObject) layout.
    /// </summary>
    public static void Write(this BinaryWriter writer, DataObject[]? dataObjects)
    {
        if (dataObjects is null)
        {
            writer.Write(-1);
            return;
        }

        writer.Write(dataObjects.Length);
        foreach (var dataObject in dataObjects)
        {
            writer.Write(dataObject);
        }
    }

    /// <summary>
    /// A length of -1 returns null. Otherwise exactly that many data objects are read.
    /// </summary>
    public static DataObject[]? ReadDataObjects(this BinaryReader reader)
    {
        var length = reader.ReadInt32();

        if (length == -1)
            return null;

        var dataObjects = new DataObject[length];
        for (var i = 0; i < length; ++i)
        {
            dataObjects[i] = reader.ReadDataObject();
        }

        return dataObjects;
    }

    /// <summary>
    /// Tag 0 is set, followed by a data object. Tag 1 is delete, followed by an identifier. Tag 2
    /// is reset, with nothing after it. This method is private and is reached only through the
    /// array overload.
    /// </summary>
    private static void Write(this BinaryWriter writer, CadEmbeddedDataOperation operation)
    {
        switch (operation)
        {
            case SetEmbeddedDataOperation set:
                writer.Write(0);
                writer.Write(set.DataObject);
                break;

            case DeleteEmbeddedDataOperation delete:
                writer.Write(1);
                writer.Write(delete.Identifier);
                break;

            case ResetEmbeddedDataOperation:
                writer.Write(2);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(operation));
        }
    }

    /// <summary>
    /// Decodes the tags from the single-operation writer. An unknown tag throws
    /// SerializationException.
    /// </summary>
    private static CadEmbeddedDataOperation ReadEmbeddedDataOperation(this BinaryReader reader)
    {
        var type = reader.ReadInt32();

        switch (type)
        {
            case 0:
                var setObject = reader.ReadDataObject();
                return new SetEmbeddedDataOperation() { DataObject = setObject };

            case 1:
                var deleteIdentifier = reader.ReadDataObjectIdentifier();
                return new DeleteEmbeddedDataOperation() { Identifier = deleteIdentifier };

            case 2:
                return new ResetEmbeddedDataOperation();

            default:
                throw new SerializationException($"Invalid operation type: {type}");
        }
    }

    /// <summary>
    /// Null is written as -1. Otherwise the count is followed by each operation with its tag and
    /// payload.
    /// </summary>
    public static void Write(this BinaryWriter writer, CadEmbeddedDataOperation[]? operations)
    {
        if (operations is null)
        {
            writer.Write(-1);
            return;
        }

        writer.Write(operations.Length);
        foreach (var operation in operations)
        {
            writer.Write(operation);
        }
    }

    /// <summary>
    /// A length of -1 returns null. Otherwise each operation is read by its tag in turn.
    /// </summary>
    public static CadEmbeddedDataOperation[]? ReadEmbeddedDataOperations(this BinaryReader reader)
    {
        var length = reader.ReadInt32();

        if (length == -1)
            return null;

        var operations = new CadEmbeddedDataOperation[length];
        for (var i = 0; i < length; ++i)
        {
            operations[i] = reader.ReadEmbeddedDataOperation();
        }

        return operations;
    }

    /// <summary>
    /// The material type is written as an int, followed by the color as a dvec3.
    /// </summary>
    public static void Write(this BinaryWriter writer, MaterialPreview preview)
    {
        writer.Write((int)preview.MaterialType);
        writer.Write(preview.Color);
    }

    public static MaterialPreview ReadMaterialPreview(this BinaryReader reader)
    {
        var materialType = (MaterialType)reader.ReadInt32();
        var color = reader.ReadDvec3();
        return new MaterialPreview { MaterialType = materialType, Color = color };
    }

    /// <summary>
    /// A null error message is written as empty, so the reader always gets a non-null string.
    /// </summary>
    public static void Write(this BinaryWriter writer, MaterialNameValidationResult validationResult)
    {
        writer.Write(validationResult.IsNameValid);
        writer.Write(validationResult.NumberOfNameDuplicates);
        writer.Write(validationResult.ErrorMessage ?? String.Empty);
    }

    public static MaterialNameValidationResult ReadMaterialNameValidationResult(this BinaryReader reader)
    {
        var isNameValid = reader.ReadBoolean();
        var numberOfNameDuplicates = reader.ReadInt32();
        var errorMessage = reader.ReadString();
        return new MaterialNameValidationResult
        {
            IsNameValid = isNameValid,
            NumberOfNameDuplicates = numberOfNameDuplicates,
            ErrorMessage = errorMessage,
        };
    }

    /// <summary>
    /// The three capability flags are written as bools in a fixed order, and
    /// ReadTransformationCapabilities reads them in that order.
    /// </summary>
    public static void Write(this BinaryWriter writer, TransformationCapabilities capabilities)
    {
        writer.Write(capabilities.NonUniformScaling);
        writer.Write(capabilities.Mirroring);
        writer.Write(capabilities.ArbitraryMatrix);
    }

    public static TransformationCapabilities ReadTransformationCapabilities(this BinaryReader reader)
    {
        var nonUniformScaling = reader.ReadBoolean();
        var mirroring = reader.ReadBoolean();
        var arbitraryMatrix = reader.ReadBoolean();
        return new TransformationCapabilities
        {
            NonUniformScaling = nonUniformScaling,
            Mirroring = mirroring,
            ArbitraryMatrix = arbitraryMatrix,
        };
    }

    /// <summary>
    /// Writes the document reference, then the camera JSON, then the sun position JSON.
    /// </summary>
    public static void Write(this RemoteBinaryWriter writer, ViewportSnapshot snapshot)
    {
        writer.WriteReference(snapshot.Document);
        writer.Write(snapshot.Camera);
        writer.Write(snapshot.SunPosition);
    }

    public static async Task<ViewportSnapshot> ReadViewportSnapshotAsync(this RemoteBinaryReader reader)
    {
        // With ConfigureAwait(false), the rest of this method may continue on another thread. The
        // following reads are synchronous on the same reader.
        var document = await reader.ReadReferenceAsync<ICadDocument>().ConfigureAwait(false);
        var camera = reader.ReadCamera();
        var sunPosition = reader.ReadSunPosition();

        return new ViewportSnapshot
        {
            Document = document,
            Camera = camera,
            SunPosition = sunPosition,
        };
    }

    /// <summary>
    /// A fresh batch writer is created for this single material, so its byte arrays are sent as
    /// references too.
    /// </summary>
    public static void Write(this RemoteBinaryWriter writer, Material material)
    {
        writer.StartBatchMaterialOperations().Write(material);
    }

    /// <summary>
    /// The material's byte arrays may still be filling after ReadMaterial returns. Waiting for the
    /// reader's background tasks ensures they are complete before the material is handed out.
    /// </summary>
    public static async Task<Material> ReadMaterialAsync(this RemoteBinaryReader reader)
    {
        var material = reader.StartBatchMaterialOperations().ReadMaterial();
        await reader.WaitForBackgroundTasksAsync();
        return material;
    }

    /// <summary>
    /// The reader-side batch gets a serializer bound to this reader. Byte arrays it produces are
    /// filled by tasks registered on this reader.
    /// </summary>
    public static BatchMaterialReader StartBatchMaterialOperations(this RemoteBinaryReader reader)
    {
        var serializer = CreateSerializerWithContext(reader, writer: null);
        return new BatchMaterialReader(reader, serializer);
    }

    /// <summary>
    /// The writer-side batch gets a serializer bound to this writer, which supplies the object ids
    /// for byte arrays.
    /// </summary>
    public static BatchMaterialWriter StartBatchMaterialOperations(this RemoteBinaryWriter writer)
    {
        var serializer = CreateSerializerWithContext(reader: null, writer);
        return new BatchMaterialWriter(writer, serializer);
    }

    /// <summary>
    /// Writes the Guid, the source as an int, and the name, then the points and triangle indices as
    /// blittable arrays.
    /// </summary>
    public static void Write(this BinaryWriter writer, PlaceableAsset asset)
    {
        writer.Write(asset.Id);
        writer.Write((int)asset.AssetSource);
        writer.Write(asset.Name);
        writer.WriteBlittable(asset.Points);
        writer.WriteBlittable(asset.TriangleIndices);
    }

    public static PlaceableAsset ReadPlaceableAsset(this BinaryReader reader)
    {
        var id = reader.ReadGuid();
        var assetSource = (AssetSourceType)reader.ReadInt32();
        var name = reader.ReadString();
        var points = reader.ReadBlittable<vec3>();
        var triangleIndices = reader.ReadBlittable<int>();

        return new PlaceableAsset { Id = id, AssetSource = assetSource, Name = name, Points = points, TriangleIndices = triangleIndices };
    }

    /// <summary>
    /// Both flags are always written. The error message follows only when HasFailed is true.
    /// </summary>
    public static void Write(this BinaryWriter writer, AssetPlacementResult result)
    {
        writer.Write(result.HasFailed);
        writer.Write(result.ShouldReturnToAssetLibrary);

        if (result.HasFailed)
        {
            writer.Write(result.ErrorMessage);
        }
    }

    /// <summary>
    /// The message is read only after a failure flag, matching the writer, and then the factory for
    /// that outcome builds the result.
    /// </summary>
    public static AssetPlacementResult ReadAssetPlacementResult(this BinaryReader reader)
    {
        var hasFailed = reader.ReadBoolean();
        var shouldReturnToAssetLibrary = reader.ReadBoolean();

        if (hasFailed)
        {
            var errorMessage = reader.ReadString();
            return AssetPlacementResult.CreateFailed(shouldReturnToAssetLibrary, errorMessage);
        }

        return AssetPlacementResult.CreateSucceeded(shouldReturnToAssetLibrary);
    }
}
