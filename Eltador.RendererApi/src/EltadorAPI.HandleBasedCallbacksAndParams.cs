using System;
using System.Runtime.InteropServices;


namespace Eltador.RendererApi;

/// <summary>
/// The callbacks and native parameter forms that the handle based entry points of
/// <see cref="EltadorNativeApi"/> and <see cref="EltadorNativeWindowApi"/> take.
/// </summary>
public static partial class EltadorAPI
{
    /// <summary>
    /// Close callback of the handle based initialisation; userData is the value given to it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackOnCloseExt(int returnCode, IntPtr userData);

    /// <summary>
    /// Renderer error callback of the handle based initialisation; the returned bool asks the
    /// renderer to close.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool EltadorCallbackProcRendererErrorExt(EngineErrorState errorState, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackRayTracedLightingStatusChange(RayTracedLightingStatusChange statusChange);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackMouseWheelDelta(int wheelDelta, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void BoundingBoxCallbackProc(BoundingBoxFlags eventType, BoundingBox boundingBox, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackRendererProcessingStatus(RendererProcessingStateFlags state);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackBrushModeSwitch(bool isBrushModeActive);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackAssetPlacementInvalidSurfaceClick();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorCallbackAssetPlacementMouseMoveAfterInvalidSurfaceClick();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EltadorStreamingCallbackProc(EltadorStreamingHandle handle, EltadorStreamingState state, IntPtr userData);

    /// <summary>
    /// Native representation of <see cref="LightParams"/>: the profile path is a pointer to a pinned
    /// zero terminated UTF-16 string, which must stay pinned while this struct is in use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct LightParams_Ptr
    {
        public float x, y, z;
        public float red, green, blue, alpha;
        public float lightIntensity;
        public LightDistribution lightDistribution;
        public LightShape lightShape;
        public float beamAngle;
        public fixed float rotation[9];
        public float shapeParam1;
        public float shapeParam2;
        public char* lightProfilePath;

        public LightParams_Ptr(in LightParams original, char* lightProfilePath_fixed)
        {
            x = original.x; y = original.y; z = original.z;
            red = original.red; green = original.green; blue = original.blue; alpha = original.alpha;
            lightIntensity = original.lightIntensity;
            lightDistribution = original.lightDistribution;
            lightShape = original.lightShape;
            beamAngle = original.beamAngle;
            for (int i = 0; i < 9 && original.rotation != null && i < original.rotation.Length; i++)
            {
                rotation[i] = original.rotation[i];
            }
            shapeParam1 = original.shapeParam1;
            shapeParam2 = original.shapeParam2;
            lightProfilePath = lightProfilePath_fixed;
        }
    }

    /// <summary>
    /// Native representation of <see cref="SoundSourceParams"/>: the file is a pointer to a pinned
    /// zero terminated UTF-16 string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SoundSourceParams_Ptr
    {
        public int id;
        public char* file;
        public float x, y, z;
        public uint maxVol;
        public float minDist;
        public float maxDist;

        public SoundSourceParams_Ptr(in SoundSourceParams original, char* file_fixed)
        {
            id = original.id;
            file = file_fixed;
            x = original.x; y = original.y; z = original.z;
            maxVol = original.maxVol;
            minDist = original.minDist;
            maxDist = original.maxDist;
        }
    }
}
