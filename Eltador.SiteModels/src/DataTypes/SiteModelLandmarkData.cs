/*
 * Landmark form of pseudo-3D data that holds building parts and landmark metadata, both init-only,
 * and takes its identity from that metadata.
 */
using System;
using System.Collections.Generic;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SiteModelLandmarkData : SiteModelPseudo3dData
    {
        private readonly IList<BuildingPart> buildingParts_;
        private readonly SiteModelLandmarkMetaData metaData_;

        public SiteModelLandmarkData()
        {
        }

        /// <summary>
        /// The Id comes from MetaData, so MetaData must be set first, or this read throws
        /// NullReferenceException.
        /// </summary>
        public override long Id => MetaData.Id;

        public IList<BuildingPart> BuildingParts { get => buildingParts_; init => buildingParts_ = value; }

        public SiteModelLandmarkMetaData MetaData { get => metaData_; init => metaData_ = value; }
    }
}
