/*
 * Interop layer data whose Unmarshal copies each of the five fields, unchanged, into the
 * Models.Layer model.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// Represents the metadata of a layer returned by Sollavex API.
    /// </summary>
    public readonly struct Layer
    {
        public readonly Guid ObjectId;
        public readonly LayerType LayerType;
        /// <summary>
        /// Marshaled as a single byte rather than the default four-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsActiveLayer;
        public readonly LayerVisibility Visibility;
        /// <summary>
        /// Passed through unchanged; no unit conversion happens here.
        /// </summary>
        public readonly double Elevation;
        
        /// <summary>
        /// The constructor is internal; outside this assembly, instances come from marshaling or
        /// default.
        /// </summary>
        internal Layer(
            Guid objectId,
            LayerType layerType,
            bool isActiveLayer,
            LayerVisibility visibility,
            double elevation)
        {
            ObjectId = objectId;
            LayerType = layerType;
            IsActiveLayer = isActiveLayer;
            Visibility = visibility;
            Elevation = elevation;
        }

        public Models.Layer Unmarshal() => new()
        {
            ObjectId = ObjectId,
            LayerType = LayerType,
            IsActiveLayer = IsActiveLayer,
            Visibility = Visibility,
            Elevation = Elevation
        };
    }
}
