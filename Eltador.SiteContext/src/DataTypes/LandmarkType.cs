/*
 * Lists the kinds of landmark, with None as the zero default.
 */
using System;

namespace Eltador.SiteContext.DataTypes
{
    [Serializable]
    public enum LandmarkType
    {
        None,
        Statue,
        Fountain,
        Monument,
        Memorial,
        ArchaeologicalSite,
        Ruins,
    }
}
