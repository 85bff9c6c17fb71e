using System;
using System.Collections.Generic;
using Acme.Base;
using Acme.Core;
using Newtonsoft.Json;
using Sandwych.GeographicLib;

namespace Acme.SiteModels.DataTypes
{
    /// <summary>
    /// Data related to a street model.
    /// </summary>
    [Serializable]
    public class SiteModelStreetData : SiteModelPseudo3dData
    {
        /// <summary>
        /// The street sections that make up this street.
        /// </summary>
        private IReadOnlyList<StreetPart> parts;

        /// <summary>
        /// Metadata for this model.
        /// </summary>
        private SiteModelStreetMetaData metadata;

        /// <summary>
        /// Creates a new street data element. This is needed for JSON serialization.
        /// </summary>
        public SiteModelStreetData()
        {
        }

        /// <summary>
        /// Read from MetaData, so this throws NullReferenceException until MetaData is set. The
        /// parameterless constructor leaves it null.
        /// </summary>
        public override long Id => MetaData.Id;

        /// <summary>
        /// Gets the various street parts making up this street.
        /// </summary>
        public IReadOnlyList<StreetPart> Parts
        {
            // The list reference is stored as given, not copied. Changes made later by whoever
            // holds the list show up here.
            get => this.parts;
            set => this.parts = value;
        }

        /// <summary>
        /// Gets the metadata for this model.
        /// </summary>
        public SiteModelStreetMetaData MetaData
        {
            get => this.metadata;
            set => this.metadata = value;
        }
    }
}
