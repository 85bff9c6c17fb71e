/*
 * Building form of pseudo-3D data that holds building parts and building-specific metadata, both
 * init-only, and takes its identity from that metadata.
 */
using System;
using System.Collections.Generic;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SiteModelBuildingData : SiteModelPseudo3dData
    {
        private readonly IList<BuildingPart> buildingParts_;
        private readonly SiteModelBuildingMetaData metaData_;

        public SiteModelBuildingData()
        {
        }

        /// <summary>
        /// The Id comes from MetaData, so MetaData must be set before Id is read, or the read
        /// throws NullReferenceException.
        /// </summary>
        public override long Id => MetaData.Id;

        public IList<BuildingPart> BuildingParts { get => buildingParts_; init => buildingParts_ = value; }

        public SiteModelBuildingMetaData MetaData { get => metaData_; init => metaData_ = value; }
    }
}
