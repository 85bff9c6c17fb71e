/*
 * Returns a new two-entry metadata map on each call: a text looked up by number from Strings, and
 * the running Rhino version.
 */
using System.Collections.Generic;
using Rhino;

namespace ClippingPlanes
{
    public class MetadataProvider : PluginBase
    {
        public MetadataProvider()
        { }

        public Dictionary<string, object> GetMetadata()
        {
            return new Dictionary<string, object>
            {
                { "CpuName", Strings.Get(2473) },
                { "RhinoVersion", RhinoApp.Version },
            };
        }
    }
}
