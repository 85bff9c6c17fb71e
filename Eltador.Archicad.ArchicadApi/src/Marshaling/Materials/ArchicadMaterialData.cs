/*
 * Native-side material record whose Demarshal turns it into the managed ArchicadMaterialData by
 * delegating to ToLocal.
 */
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Colors;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials;

public struct ArchicadMaterialData : IDemarshalable<Archicad.ArchicadApi.Materials.ArchicadMaterialData>
{
    /// <summary>
    /// Name and TextureLocation point to UTF-16 strings that ToLocal reads with
    /// Marshal.PtrToStringUni.
    /// </summary>
    public IntPtr Name;
    public Archicad.ArchicadApi.Materials.API_MaterTypeID MType;
    public int LibraryMaterialIndex;
    public Guid Guid;
    public double AmbientPc;
    public double DiffusePc;
    public double SpecularPc;
    public double TranspPc;
    public double Shine;
    public double TranspAtt;
    public double EmissionAtt;
    public ApiRgbColor SurfaceRgb;
    public ApiRgbColor SpecularRgb;
    public ApiRgbColor EmissionRgb;
    public double XSize;
    public double YSize;
    public double RotAng;
    /// <summary>
    /// sbyte flags: ToNative writes 1 for true and 0 for false.
    /// </summary>
    public sbyte IsTransparentPattern;
    public sbyte LocationHasExtension;
    public IntPtr TextureLocation;
    public TextureData TextureContent;
    /// <summary>
    /// Copied unchanged in both directions.
    /// </summary>
    public EltadorMaterialDataContainer EltadorMaterialDataContainer;

    public readonly Archicad.ArchicadApi.Materials.ArchicadMaterialData Demarshal() => this.ToLocal();
}
