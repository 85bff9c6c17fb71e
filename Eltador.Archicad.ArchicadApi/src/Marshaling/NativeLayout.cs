using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// Native blocks for <see cref="LayoutMarshaller{T, TNative}"/>: each is as large as the host struct of the same name
/// (Marshal.SizeOf of the managed struct, whose attributes give its layout).
/// </summary>
public static class NativeLayout
{
    [StructLayout(LayoutKind.Sequential, Size = 2848)] public struct API_NavigatorItem { }
    [StructLayout(LayoutKind.Sequential, Size = 2528)] public struct API_NavigatorView { }
    [StructLayout(LayoutKind.Sequential, Size = 208)] public struct API_NavigatorSet { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] public struct API_3DWindowInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 416)] public struct ProjectionInfoParams { }
    [StructLayout(LayoutKind.Sequential, Size = 272)] public struct CameraInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 336)] public struct EltadorAssetData { }
    [StructLayout(LayoutKind.Sequential, Size = 64)] public struct ArchicadTransform { }
}
