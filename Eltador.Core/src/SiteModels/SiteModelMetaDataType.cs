/*
 * Serializable enum with four members, implicitly numbered 0 through 3.
 */
namespace Eltador.SiteModels
{
    using System;
    
    [Serializable]
    public enum SiteModelMetaDataType
    {
        Buildings,
        Streets,
        Landmarks,
        Topography,
    }
}
