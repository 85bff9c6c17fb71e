/*
 * Converts materials between the managed model and the native marshaling structs. Reading copies
 * native strings and texture bytes into managed objects, and deserializes the extended rendering
 * properties from a UTF-16 string container. Writing fills native structs with HGlobal string
 * copies and pinned byte arrays and structs. Each of these registers its release in the caller's
 * cleanup list, so every pointer stays valid only until that list is run after the native call.
 * EltadorMaterialData carries the extended properties as a JSON-serializable class, alongside a
 * container that may also carry texture data.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Textures;

namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Converted through ArchicadMaterialDataMarshaller when passed across the native boundary.
/// </summary>
[NativeMarshalling(typeof(ArchicadMaterialDataMarshaller))]
public class ArchicadMaterialData
{
    public string? Name;
    public API_MaterTypeID MType;
    public Guid Guid;
    public LibraryMaterialIndex? Index;
    public double AmbientPc;
    public double DiffusePc;
    public double SpecularPc;
    public double TranspPc;
    public double Shine;
    public double TranspAtt;
    public double EmissionAtt;
    public Colors.ApiRgbColor SurfaceRgb;
    public Colors.ApiRgbColor SpecularRgb;
    public Colors.ApiRgbColor EmissionRgb;
    public double XSize;
    public double YSize;
    public double RotAng;
    public bool IsTransparentPattern;
    public string? TextureLocation;
    /// <summary>
    /// Filled when reading only if the embedded texture's name matches TextureLocation.
    /// </summary>
    public byte[]? TextureContent;
    public EltadorMaterialData? EltadorMaterialData;
}

public static class ArchicadMaterialParameterExtensions
{
    public static ArchicadMaterialData ToLocal(this in Marshaling.Materials.ArchicadMaterialData data)
    {
        // Strings are read before the object is built, because the texture bytes are kept or
        // dropped based on the location.
        string? textureLocation = data.GetTextureLocation();
        TextureData? textureData = data.GetTextureData();
        
        byte[]? content = GetContent(textureData, textureLocation);

        string? name = data.GetName();

        return new()
        {
            Name = name,
            MType = data.MType,
            Index = new()
            {
                Index = data.LibraryMaterialIndex
            },
            Guid = data.Guid,
            AmbientPc = data.AmbientPc,
            DiffusePc = data.DiffusePc,
            SpecularPc = data.SpecularPc,
            TranspPc = data.TranspPc,
            Shine = data.Shine,
            TranspAtt = data.TranspAtt,
            EmissionAtt = data.EmissionAtt,
            SurfaceRgb = data.SurfaceRgb,
            SpecularRgb = data.SpecularRgb,
            EmissionRgb = data.EmissionRgb,
            XSize = data.XSize,
            YSize = data.YSize,
            RotAng = data.RotAng,
            IsTransparentPattern = data.IsTransparentPattern.ToBool(),
            TextureLocation = textureLocation,
            TextureContent = content,
            EltadorMaterialData = data.DeserializeEltadorMaterialData()
        };

        // Case-insensitive match against the location's file name with or without extension: a
        // location ending in "Brick.JPG" matches "brick.jpg" and "brick" but not "brick.png".
        bool TextureContentIsCurrent(string textureContentName, string location)
        {
            return textureContentName.Equals(Path.GetFileName(location), StringComparison.InvariantCultureIgnoreCase) 
                   || textureContentName.Equals(Path.GetFileNameWithoutExtension(location), StringComparison.InvariantCultureIgnoreCase);
        }

        // Returns null when the texture has no name, there is no location, or the name does not
        // match; a match returns the bytes of the captured textureData.
        byte[]? GetContent(TextureData? y, string? loc)
        {
            string? textureContentName = y?.Name;
            
            return textureContentName is not null && loc is not null && TextureContentIsCurrent(textureContentName, loc)
                ? textureData.Content 
                : null;
        }
    }

    /// <summary>
    /// Every pointer in the result stays valid only until the actions added to cleanupActions run,
    /// so the caller runs them after the native call. A null Index becomes 0, and a null or
    /// extension-less location gives LocationHasExtension false.
    /// </summary>
    public static Marshaling.Materials.ArchicadMaterialData ToNative(this ArchicadMaterialData data, System.Collections.Generic.IList<Action> cleanupActions)
    {
        Marshaling.Materials.ArchicadMaterialData native = new()
        {
            Name = StringToIntPtr(data.Name, cleanupActions),
            MType = data.MType,
            LibraryMaterialIndex = data.Index?.Index ?? 0,
            Guid = data.Guid,
            AmbientPc = data.AmbientPc,
            DiffusePc = data.DiffusePc,
            SpecularPc = data.SpecularPc,
            TranspPc = data.TranspPc,
            Shine = data.Shine,
            TranspAtt = data.TranspAtt,
            EmissionAtt = data.EmissionAtt,
            SurfaceRgb = data.SurfaceRgb,
            SpecularRgb = data.SpecularRgb,
            EmissionRgb = data.EmissionRgb,
            XSize = data.XSize,
            YSize = data.YSize,
            RotAng = data.RotAng,
            IsTransparentPattern = data.IsTransparentPattern.ToSByte(),
            LocationHasExtension = (!string.IsNullOrEmpty(Path.GetExtension(data.TextureLocation))).ToSByte(),
            TextureLocation = StringToIntPtr(data.TextureLocation, cleanupActions),
            TextureContent = CreateTextureContent(data, cleanupActions),
            EltadorMaterialDataContainer = SerializeEltadorMaterialData(data.EltadorMaterialData, cleanupActions)
        };

        return native;
    }

    /// <summary>
    /// Copies DataSize bytes from native memory and decodes them as UTF-16 (Encoding.Unicode); the
    /// size is truncated to int. Texture data is read only when the container has data and its
    /// pointer is non-zero.
    /// </summary>
    public static EltadorMaterialDataContainer ToLocal(this in Marshaling.Materials.EltadorMaterialDataContainer container)
    {
        string? data = null;
        EltadorMaterialTextureData? textureData = null;
        if (container.HasData)
        {
            int dataSize = (int)container.DataSize;
            byte[] dataBuffer = new byte[dataSize];
            Marshal.Copy(container.Data, dataBuffer, 0, dataSize);
            data = System.Text.Encoding.Unicode.GetString(dataBuffer);
            if (container.TextureData != IntPtr.Zero)
            {
                textureData = container.TextureData.ToLocal();
            }
        }

        EltadorMaterialDataContainer local = new()
        {
            Version = container.Version,
            Data = data,
            TextureData = textureData
        };
        return local;;
    }
    
    /// <summary>
    /// A slot without bytes (zero pointer or size ≤ 0) becomes null even when it has a path.
    /// Otherwise the bytes are copied into a new array, and the path is read as UTF-16 (null for a
    /// zero pointer).
    /// </summary>
    public static TextureData? ToLocal(this in Marshaling.Materials.Textures.TextureData textureData)
    {
        if (textureData.Data == IntPtr.Zero || textureData.Size <= 0)
        {
            return null;
        }
        
        var local = new TextureData
        {
            Content = new byte[textureData.Size],
            Path = Marshal.PtrToStringUni(textureData.Path)
        };
        Marshal.Copy(textureData.Data, local.Content, 0, textureData.Size);
        return local;
    }
    
    /// <summary>
    /// Each slot is converted on its own; a null slot still yields a struct, with zero pointers and
    /// size 0.
    /// </summary>
    public static Marshaling.Materials.Textures.EltadorMaterialTextureData ToNative(this EltadorMaterialTextureData textureData, 
        System.Collections.Generic.IList<Action> cleanupActions)
    {
        return new()
        {
            Diffuse = textureData.Diffuse.ToNative(cleanupActions),
            Bump = textureData.Bump.ToNative(cleanupActions),
            Roughness = textureData.Roughness.ToNative(cleanupActions),
            Mask = textureData.Mask.ToNative(cleanupActions)
        };
    }
    
    /// <summary>
    /// Slots that carry no bytes come back as null.
    /// </summary>
    public static EltadorMaterialTextureData ToLocal(this in Marshaling.Materials.Textures.EltadorMaterialTextureData container)
    {
        return new()
        {
            Diffuse = container.Diffuse.ToLocal(),
            Bump = container.Bump.ToLocal(),
            Roughness = container.Roughness.ToLocal(),
            Mask = container.Mask.ToLocal()
        };
    }

    /// <summary>
    /// Makes its own HGlobal copy of TextureLocation, separate from the one in the material struct,
    /// and pins the byte array; Size is 0 when there are no bytes.
    /// </summary>
    private static Marshaling.Materials.Textures.TextureData CreateTextureContent(ArchicadMaterialData data,
        System.Collections.Generic.IList<Action> cleanupActions)
    {
        Marshaling.Materials.Textures.TextureData textureContent = new()
        {
            Path = StringToIntPtr(data.TextureLocation, cleanupActions),
            Data = data.TextureContent?.ToNative(cleanupActions) ?? IntPtr.Zero,
            Size = data.TextureContent?.Length ?? 0
        };
        return textureContent;
    }
    
    /// <summary>
    /// Copies the native struct out of unmanaged memory before converting it; a zero pointer gives
    /// null.
    /// </summary>
    private static EltadorMaterialTextureData? ToLocal(this IntPtr textureDataPtr)
    {
        if (textureDataPtr == IntPtr.Zero)
        {
            return null;
        }
        var native = Marshal.PtrToStructure<Marshaling.Materials.Textures.EltadorMaterialTextureData>(textureDataPtr);
        return native.ToLocal();
    }
    
    /// <summary>
    /// Encodes the serialized string as UTF-16 and pins it; DataSize is in bytes, so "ab" gives 4.
    /// Texture data is attached only when Data is present.
    /// </summary>
    private static Marshaling.Materials.EltadorMaterialDataContainer ToNative(this in EltadorMaterialDataContainer container, 
        System.Collections.Generic.IList<Action> cleanupActions)
    {
        ulong dataSize = 0;
        IntPtr dataPtr = IntPtr.Zero;
        IntPtr textureDataPtr = IntPtr.Zero;
        
        if (container.HasData)
        {
            byte[]? bytes = System.Text.Encoding.Unicode.GetBytes(container.Data!);
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            cleanupActions.Add(handle.Free);
            dataPtr = handle.AddrOfPinnedObject();
            dataSize = (ulong)bytes.Length;
            textureDataPtr = container.TextureData?.ToNative(cleanupActions).ToNativePtr(cleanupActions) ?? IntPtr.Zero;
        }
        
        Marshaling.Materials.EltadorMaterialDataContainer native = new()
        {
            Version = container.Version,
            Data = dataPtr,
            DataSize = dataSize,
            TextureData = textureDataPtr
        };
        return native;
    }
    
    /// <summary>
    /// GCHandle.Alloc boxes the struct, so the returned address points to the pinned boxed copy,
    /// not the caller's variable; it stays pinned until cleanup runs.
    /// </summary>
    private static IntPtr ToNativePtr(this in Marshaling.Materials.Textures.EltadorMaterialTextureData marshalable, 
        System.Collections.Generic.IList<Action> cleanupActions)
    {
        var handle = GCHandle.Alloc(marshalable, GCHandleType.Pinned);
        cleanupActions.Add(handle.Free);
        return handle.AddrOfPinnedObject();
    }

    /// <summary>
    /// A null texture or one without bytes still passes its path, if any, with a zero data pointer
    /// and size 0.
    /// </summary>
    private static Marshaling.Materials.Textures.TextureData ToNative(this TextureData? textureData, 
        System.Collections.Generic.IList<Action> cleanupActions)
    {
        if (textureData?.Content is null)
        {
            return new()
            {
                Path = textureData?.Path is null ? IntPtr.Zero : StringToIntPtr(textureData.Path, cleanupActions),
                Data = IntPtr.Zero,
                Size = 0
            };
        }
        
        // The content array is pinned, and the pin is released by the cleanup list.
        return new()
        {
            Path = StringToIntPtr(textureData.Path, cleanupActions),
            Data = textureData.Content.ToNative(cleanupActions),
            Size = textureData.Content.Length
        };
    }
    
    private static IntPtr ToNative(this byte[] content, System.Collections.Generic.IList<Action> cleanupActions)
    {
        var handle = GCHandle.Alloc(content, GCHandleType.Pinned);
        cleanupActions.Add(handle.Free);
        return handle.AddrOfPinnedObject();
    }

    /// <summary>
    /// A null string gives a zero pointer and registers no cleanup; otherwise a UTF-16 copy in
    /// unmanaged memory is freed by the registered action.
    /// </summary>
    private static IntPtr StringToIntPtr(string? input, System.Collections.Generic.IList<Action> cleanupActions)
    {
        if (input is null) return IntPtr.Zero;

        var output = Marshal.StringToHGlobalUni(input);

        cleanupActions.Add(() => { Marshal.FreeHGlobal(output); });

        return output;
    }
    
    private static string? GetName(this in Marshaling.Materials.ArchicadMaterialData data)
    {
        // A zero pointer gives null.
        return data.Name == IntPtr.Zero ? null : Marshal.PtrToStringUni(data.Name);
    }
    
    private static string? GetTextureLocation(this Marshaling.Materials.ArchicadMaterialData data)
    {
        return data.TextureLocation == IntPtr.Zero ? null : Marshal.PtrToStringUni(data.TextureLocation);
    }

    private static TextureData? GetTextureData(this Marshaling.Materials.ArchicadMaterialData data)
    {
        TextureData? textureData = data.TextureContent.ToLocal();
        return textureData;
    }

    /// <summary>
    /// Whatever the serializer returns for the container, including one without data, is passed on
    /// unchecked.
    /// </summary>
    private static EltadorMaterialData DeserializeEltadorMaterialData(this Marshaling.Materials.ArchicadMaterialData data)
    {
        EltadorMaterialDataContainer marshaledContainer = data.EltadorMaterialDataContainer.ToLocal();
        var eltadorMaterialData = EltadorMaterialDataSerializer.Deserialize(marshaledContainer);
        return eltadorMaterialData;
    }
    
    /// <summary>
    /// Null gives an all-zero container with version 0 and no allocations.
    /// </summary>
    private static Marshaling.Materials.EltadorMaterialDataContainer SerializeEltadorMaterialData(EltadorMaterialData? eltadorMaterialData,
        System.Collections.Generic.IList<Action> cleanupActions)
    {
        if (eltadorMaterialData is null)
        {
            return new()
            {
                Version = 0,
                Data = IntPtr.Zero,
                DataSize = 0,
                TextureData = IntPtr.Zero
            };
        }
        
        var container = EltadorMaterialDataSerializer.Serialize(eltadorMaterialData);
        return container.ToNative(cleanupActions);
    }
}

/// <summary>
/// Must not be a record type(!), because we later compare by reference
/// </summary>
[Serializable]
public class EltadorMaterialData
{
    /// <summary>
    /// The JSON entry named "Type" holds TypeV1, while the Type property itself is ignored; TypeV3
    /// is written under its own name.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(PropertyName = nameof(Type))]
    public Cad.Materials.MaterialType TypeV1 { get; private set; }
    [Newtonsoft.Json.JsonProperty(PropertyName = "TypeV3")]
    private Cad.Materials.MaterialType TypeV3 { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public Cad.Materials.MaterialType Type
    {
        get => TypeV3;
        set
        {
            // Water is written to TypeV1 as Standard, and the true value goes to TypeV3: setting
            // Water gives TypeV1 = Standard and TypeV3 = Water. The getter reads TypeV3 only, so
            // JSON containing only "Type" leaves Type at the enum's default.
            TypeV1 = value == Cad.Materials.MaterialType.Water ? Cad.Materials.MaterialType.Standard : value;
            TypeV3 = value;
        }
    }
    
    // Diffuse
    public ArchicadTexture? DiffuseTexture { get; set; }
    public double ImageFade { get; set; }
    
    // Bump
    public ArchicadTexture? BumpTexture { get; set; }
    public double BumpAmount { get; set; }
    public double NormalMapIntensity { get; set; }

    /// <summary>
    /// Serialized under the JSON name "BumpMapType".
    /// </summary>
    [Newtonsoft.Json.JsonProperty(PropertyName = "BumpMapType")]
    public BumpMapKind BumpMapKind { get; set; }
    
    // Emissive
    public Cad.Materials.ExplicitColor EmissiveColor { get; set; }
    public double EmissiveStrength { get; set; }
    
    // Physically based properties
    public ArchicadTexture? RoughnessTexture { get; set; }
    public double Roughness { get; set; }
    public double Metallic { get; set; }
    public ArchicadTexture? MaskTexture { get; set; }

    // Glass properties
    public Cad.Materials.ExplicitColor TintColor { get; set; }
    public double IndexOfRefraction { get; set; }
    public bool IsSolidGlass { get; set; }
    
    // Water properties
    public Cad.Materials.ExplicitColor WaterColor { get; set; }
    public bool OverrideWindSettings { get; set; }
    public double WindIntensity { get; set; }
    public double WindDirectionAngle { get; set; }
    public double WaveHeight { get; set; }
    public double WaveScale { get; set; }
    public double CausticsIntensity { get; set; }

    // Grass properties
    public double GrassHeight { get; set; }
    public double GrassHeightVariation { get; set; }
}

/// <summary>
/// Serialized material properties as a string plus optional texture data, with a version number.
/// </summary>
public struct EltadorMaterialDataContainer
{
    public short Version;
    public string? Data;
    public EltadorMaterialTextureData? TextureData;
    /// <summary>
    /// Depends only on Data: when Data is null, any TextureData is neither sent to native code nor
    /// read back.
    /// </summary>
    public bool HasData => Data is not null;
}
