/*
 * Declares the callback signatures through which changes to the Sollavex scene graph are reported:
 * camera changes, plus add, modify and remove events for lights, materials, render objects and
 * tessellations. Every signature starts with an EventMetadata, and scene items are addressed by
 * VgsId. Because of this, objects and mesh lights refer to tessellations and materials by
 * identifier instead of carrying geometry themselves. Large values such as matrices, vectors and
 * spans are taken as in parameters, which pass them by read-only reference without a copy.
 */
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.Marshaling;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api.Marshaling.Delegates
{
    /// <summary>
    /// Contains all delegates that are used to record changes to the Sollavex scene graph.
    /// </summary>
    public static class VgsDelegates
    {
        /// <summary>
        /// The camera is the only scene element reported without a VgsId, and it has only a modify
        /// callback, with no add or remove counterpart.
        /// </summary>
        public delegate void OnCameraModify(in EventMetadata metadata, in Camera camera);

        #region Lights

        public delegate void OnLightAdd(
            in EventMetadata metadata,
            in VgsId lightId);

        /// <summary>
        /// IES lights carry their photometric profile as a raw byte span, alongside a full
        /// transform matrix.
        /// </summary>
        public delegate void OnLightModifyIes(
            in EventMetadata metadata,
            in VgsId lightId,
            double brightness,
            LightBrightnessUnit unit,
            in dmat4 transform,
            in dvec3 color,
            in UnmanagedSpan<byte> iesProfile);

        /// <summary>
        /// Unlike the other light kinds, mesh lights get their shape from a tessellation identifier
        /// and a span of material identifiers.
        /// </summary>
        public delegate void OnLightModifyMesh(
            in EventMetadata metadata,
            in VgsId lightId,
            double brightness,
            LightBrightnessUnit unit,
            in dmat4 transform,
            in dvec3 color,
            in VgsId tessellationId,
            in UnmanagedSpan<VgsId> materialIds);

        /// <summary>
        /// Point lights are placed by position alone, with no direction or transform.
        /// </summary>
        public delegate void OnLightModifyPoint(
            in EventMetadata metadata,
            in VgsId lightId,
            double brightness,
            LightBrightnessUnit unit,
            in dvec3 position,
            in dvec3 color);

        /// <summary>
        /// Spot lights add a direction and inner and outer cone angles to the point light
        /// parameters.
        /// </summary>
        public delegate void OnLightModifySpot(
            in EventMetadata metadata,
            in VgsId lightId,
            double brightness,
            LightBrightnessUnit unit,
            in dvec3 position,
            in dvec3 direction,
            in dvec3 color,
            double innerAngle,
            double outerAngle);

        public delegate void OnLightRemove(
            in EventMetadata metadata,
            in VgsId lightId);

        #endregion

        #region Materials

        /// <summary>
        /// Takes raw pointers to native material structures, so the delegate is declared unsafe and
        /// implementations need an unsafe context to read them.
        /// </summary>
        public unsafe delegate void OnMaterialAdd(
            in EventMetadata metadata,
            in VgsId materialId,
            in UnmanagedSpan<char> materialName,
            NativeMaterial* vwMaterial,
            EltadorMaterial* ensMaterial,
            MaterialAttachedImages* attachedImages);

        /// <summary>
        /// Texture slots arrive as RawBitmapImage values, and amplitudes and roughness are passed
        /// as separate doubles.
        /// </summary>
        public delegate void OnMaterialModify(
            in EventMetadata metadata,
            in VgsId materialId,
            in dvec4 color,
            Bool repeatHorizontal,
            Bool repeatVertical,
            in RawBitmapImage diffuse,
            in RawBitmapImage mask,
            in RawBitmapImage bump,
            double bumpAmplitude,
            in RawBitmapImage reflection,
            double reflectionAmplitude,
            double reflectionRoughness);

        public delegate void OnMaterialRemove(
            in EventMetadata metadata,
            in VgsId materialId);
        
        #endregion

        #region RenderObjects

        /// <summary>
        /// Proxy data is optional; otherwise the object is defined by the tessellation it
        /// references.
        /// </summary>
        public delegate void OnObjectAdd(
            in EventMetadata metadata,
            in VgsId objectId,
            in VgsId tessellationId,
            in Optional<ObjectProxyData> proxyData);

        public delegate void OnObjectModifyMaterial(
            in EventMetadata metadata,
            in VgsId objectId,
            in UnmanagedSpan<VgsId> materialIds);

        public delegate void OnObjectModifyTransform(
            in EventMetadata metadata,
            in VgsId objectId,
            in dmat4 transform);

        public delegate void OnObjectRemove(
            in EventMetadata metadata,
            in VgsId objectId);

        #endregion

        #region RenderTessellations

        public delegate void OnTessellationAdd(
            in EventMetadata metadata,
            in VgsId tessellationId);

        /// <summary>
        /// Begin and End carry only the tessellation identifier, so geometry arrives only through
        /// the subpart callback.
        /// </summary>
        public delegate void OnTessellationModifyBegin(
            in EventMetadata metadata,
            in VgsId tessellationId);

        public delegate void OnTessellationModifyEnd(
            in EventMetadata metadata,
            in VgsId tessellationId);

        /// <summary>
        /// Positions, normals and uvs are double-precision spans, while triangles are integer
        /// triples.
        /// </summary>
        public delegate void OnTessellationModifySubpart(
            in EventMetadata metadata,
            in VgsId tessellationId,
            in UnmanagedSpan<dvec3> positions,
            in UnmanagedSpan<dvec3> normals,
            in UnmanagedSpan<dvec2> uvs,
            in UnmanagedSpan<ivec3> triangles);

        public delegate void OnTessellationRemove(
            in EventMetadata metadata,
            in VgsId tessellationId);

        #endregion
    }
}
