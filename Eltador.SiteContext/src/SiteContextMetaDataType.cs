/*
 * Sequential values 0 to 3, unlike the same-named bit flags in GeometrySelections.
 */
using System;

namespace Eltador.SiteContext
{
    [Serializable]
    public enum SiteContextMetaDataType
    {
        Buildings = 0,
        Streets = 1,
        Landmarks = 2,
        Topography = 3,
    }
}
