/*
 * Pairs an array of meshes with metadata; both are init-only over readonly fields, so they are
 * fixed once object initialization ends.
 */
using System;
using Newtonsoft.Json;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public class SiteModel3dData
    {
        private readonly SiteModelMesh[] meshes_;
        private readonly SiteModelMetaData metaData_;

        public SiteModel3dData()
        {
        }

        public SiteModelMesh[] Meshes { get => meshes_; init => meshes_ = value; }

        /// <summary>
        /// The declared type is the base metadata record, whose subtypes include building and
        /// elevation metadata, and it is serialized through a custom converter.
        /// </summary>
        [JsonConverter(typeof(SiteModelMetaDataConverter))]
        public virtual SiteModelMetaData MetaData { get => metaData_; init => metaData_ = value; }
    }
}
