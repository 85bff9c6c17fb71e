using System;

namespace ClippingPlanes
{
    /// <summary>
    /// The texture mapping event is only reliable from this host release on.
    /// </summary>
    public class HostCapabilities
    {
        /// <summary>
        /// Evaluated once per instance from the running host version.
        /// </summary>
        private readonly bool supportsTextureMappingEvent = Rhino.RhinoApp.Version >= new Version(6, 0, 17269, 9391);

        public bool SupportsTextureMappingEvent => supportsTextureMappingEvent;
    }
}
