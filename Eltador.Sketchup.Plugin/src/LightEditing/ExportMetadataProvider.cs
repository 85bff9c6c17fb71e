/*
 * Supplies export metadata as a new dictionary on every call, tagging the type as "skpdata" and
 * passing the host's SketchupDiskSource value under "native".
 */
using System.Collections.Generic;

namespace LightEditing
{
    public class ExportMetadataProvider : IExportMetadata
    {
        private readonly ToolHost Internal;

        public ExportMetadataProvider(ToolHost sketchupInternal)
        {
            Internal = sketchupInternal;
        }
        public Dictionary<string, object> GetMetadata()
        {
            return new Dictionary<string, object>()
            {
                {"type", "skpdata"},
                {"native", Internal.SketchupDiskSource}
            };
        }
    }
}
