/*
 * Signatures for callbacks that native code calls into managed code, one for each scene event:
 * materials, objects, tessellations, lights, assets, the heliodon, the camera and change
 * notifications. Each delegate uses StdCall and takes a CallbackMetadata first, followed by the
 * ids and values of its event. A delegate instance handed to native code has to stay referenced
 * from managed code for as long as native code may invoke it, because otherwise the garbage
 * collector can reclaim it.
 */
using Eltador.Sollavex.Plugin.Models;
using System.Runtime.InteropServices;
using size_t = System.UIntPtr;

namespace MaterialConversion {
    public static class CallbackDelegates {
        /// <summary>
        /// MarshalAs I1 reads each bool as one byte rather than the four-byte default. The RawImage
        /// arguments and GlmSharp vectors arrive by value, so their layouts must match what the
        /// caller passes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MaterialDefinedDelegate(CallbackMetadata metadata, VgsId materialId, GlmSharp.dvec4 color, [MarshalAs(UnmanagedType.I1)] bool repeatHorizontal, [MarshalAs(UnmanagedType.I1)] bool repeatVertical, RawImage diffuse, RawImage mask, RawImage bump, double bumpAmplitude, RawImage reflection, double reflectionAmplitude, double reflectionRoughness);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ObjectRemovedDelegate(CallbackMetadata metadata, VgsId objectId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ChangeNotifiedDelegate(CallbackMetadata metadata, VgsId changeId);

        /// <summary>
        /// AssetInstanceSetDelegate and AssetInstanceUpdatedDelegate share one signature, passing
        /// the ObjectRecord by value next to the instance id.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void AssetInstanceSetDelegate(CallbackMetadata metadata, VgsId assetInstanceId, ObjectRecord asset);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TessellationRemovedDelegate(CallbackMetadata metadata, VgsId tessellationId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void HeliodonSelectedDelegate(CallbackMetadata metadata, VgsId heliodonId);

        /// <summary>
        /// SizeParamIndex is zero-based, so 7 points at iesProfileSize and the marshaler sizes the
        /// iesProfile array from that pointer-sized count.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void IesLightDefinedDelegate(CallbackMetadata metadata, VgsId lightId, double brightness, Priority unit, GlmSharp.dmat4 transform, GlmSharp.dvec3 color, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)] byte[] iesProfile, size_t iesProfileSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void LightRemovedDelegate(CallbackMetadata metadata, VgsId lightId);

        /// <summary>
        /// Unlike the id-based callbacks, this one carries only a ProjectionKind value after the
        /// metadata.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TessellationQualityDelegate(CallbackMetadata metadata, ProjectionKind tessellationQuality);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void PointLightDefinedDelegate(CallbackMetadata metadata, VgsId lightId, double brightness, Priority unit, GlmSharp.dvec3 position, GlmSharp.dvec3 color);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ObjectTessellationDelegate(CallbackMetadata metadata, VgsId objectId, VgsId tessellationId);

        /// <summary>
        /// Index 8 is materialsSize, which gives the length of materialIds. The tessellationId just
        /// before the array is a single id, not a count.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MeshLightDefinedDelegate(CallbackMetadata metadata, VgsId lightId, double brightness, Priority unit, GlmSharp.dmat4 transform, GlmSharp.dvec3 color, VgsId tessellationId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] VgsId[] materialIds, size_t materialsSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void AssetInstanceRemovedDelegate(CallbackMetadata metadata, VgsId assetInstanceId);

        /// <summary>
        /// ProjectChangedDelegate, like SimpleNotifyDelegate below, carries nothing but the
        /// metadata.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProjectChangedDelegate(CallbackMetadata metadata);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TessellationUpdatedDelegate(CallbackMetadata metadata, VgsId tessellationId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ObjectTransformedDelegate(CallbackMetadata metadata, VgsId objectId, GlmSharp.dmat4 transform);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TessellationCreatedDelegate(CallbackMetadata metadata, VgsId tessellationId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ChangeRevokedDelegate(CallbackMetadata metadata, VgsId changeId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void AssetInstanceUpdatedDelegate(CallbackMetadata metadata, VgsId assetInstanceId, ObjectRecord asset);

        /// <summary>
        /// With objectId at index 1 and the array at index 2, index 3 is materialIdsSize, which
        /// sets how many ids the array holds.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ObjectMaterialsSetDelegate(CallbackMetadata metadata, VgsId objectId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] VgsId[] materialIds, size_t materialIdsSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SpotLightDefinedDelegate(CallbackMetadata metadata, VgsId lightId, double brightness, Priority unit, GlmSharp.dvec3 position, GlmSharp.dvec3 direction, GlmSharp.dvec3 color, double innerAngle, double outerAngle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DirectionalLightDefinedDelegate(CallbackMetadata metadata, VgsId lightId, double brightness, Priority unit, GlmSharp.dvec3 direction, GlmSharp.dvec3 color);

        /// <summary>
        /// materialName has no MarshalAs, so the delegate's default string marshaling applies,
        /// unlike the LPWStr strings in IPluginApi. The three IntPtr arguments arrive as raw
        /// addresses that the handler has to interpret itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MaterialNamedDelegate(CallbackMetadata metadata, VgsId materialId, string materialName, System.IntPtr vwMaterialPtr, System.IntPtr ensMaterialPtr, System.IntPtr attachedImagesPtr);

        /// <summary>
        /// CameraChangedDelegate passes a SollavexCamera value rather than an id.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CameraChangedDelegate(CallbackMetadata metadata, SollavexCamera sollavexCamera);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MaterialRemovedDelegate(CallbackMetadata metadata, VgsId materialId);

        /// <summary>
        /// Each array has its own count: positions, normals, uvs and triangles take their lengths
        /// from parameters 6 to 9 in that order, so the four arrays need not be the same length.
        /// Each triangle is an ivec3 of three ints.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MeshDataDelegate(CallbackMetadata metadata, VgsId tessellationId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] GlmSharp.dvec3[] positions, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)] GlmSharp.dvec3[] normals, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] GlmSharp.dvec2[] uvs, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9)] GlmSharp.ivec3[] triangles, size_t positionsSize, size_t normalsSize, size_t uvsSize, size_t trianglesSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void LightUpdatedDelegate(CallbackMetadata metadata, VgsId lightId);

        /// <summary>
        /// HeliodonDataDelegate pairs the heliodon id with a LocationData value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void HeliodonDataDelegate(CallbackMetadata metadata, VgsId heliodonId, LocationData heliodon);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void TessellationDeletedDelegate(CallbackMetadata metadata, VgsId tessellationId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SimpleNotifyDelegate(CallbackMetadata metadata);
    }
}
