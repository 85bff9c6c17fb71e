/*
 * Serializable categories of site context metadata for buildings, streets, landmarks and
 * topography.
 */
using System;

namespace Eltador.SiteContext
{
    [Serializable]
    public enum SiteContextMetaDataType
    {
        Buildings,
        Streets,
        Landmarks,
        Topography
    }
}
