/*
 * Supplies the CAD embedded data store for the standalone host, where no CAD document exists to
 * carry such data.
 */
using Eltador.Cad.EmbeddedData;

namespace Eltador.Host
{
    /// <summary>
    /// Every embedded data collection is null; callers must check for null before using it.
    /// </summary>
    public class StandaloneEmbeddedData : ICadEmbeddedData
    {
            /// <summary>
            /// Each getter creates nothing and returns null on every read, so repeated reads never
            /// allocate.
            /// </summary>
            public ICadEmbeddedDataObjects EltadorViews { get { return null;}}
            public ICadEmbeddedDataObjects VisualSettingPresets { get { return null;}}
            public ICadEmbeddedDataObjects CollaborationIssues { get { return null;}}
            public ICadEmbeddedDataObjects SiteContextConfiguration { get { return null;}}
            public ICadEmbeddedDataObjects SiteContextData { get { return null;}}
            public ICadEmbeddedDataObjects BuildingPerformance { get { return null;}}
            public ICadEmbeddedDataObjects RoomDetection { get { return null;}}
            public ICadEmbeddedDataObjects LightPresets { get { return null;}}
    }
}
