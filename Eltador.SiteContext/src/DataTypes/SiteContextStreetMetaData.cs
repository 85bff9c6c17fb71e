using System;
using System.Globalization;

namespace Eltador.SiteContext.DataTypes
{
    /// <summary>
    /// A class holding data describing an existing street in the OSM data importer SiteContext data
    /// The name and nameTranslations fields do not need to be defined, since there are cases where
    /// the name of a street is not present in the OSM data. Still, potential residents, their cars,
    /// and public transport routes would still need to tavel the roads in question, so they can
    /// not simply be left out to not overcomplicate the rendering, but they also do not need to
    /// be rendered with a name
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S3604:\"private set\" property accessor modifier should not match accessibility",
        Justification = "Those define the default and the values are set in the inheriting instances")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility",
        Justification = "We want that Json.NET can naively serialize our properties")]
    [JetBrains.Annotations.PublicAPI]
    public record SiteContextStreetMetaData : SiteContextMetaData
    {
        public const string MetaDataTypeString = "SiteModelStreetMetaData";

        public override string MetaDataType => MetaDataTypeString;

        /// <summary>
        /// Neither required nor initialized, so it stays null for unnamed streets; such streets are
        /// still kept and must be handled without a name.
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Also optional and null unless set; keyed by culture, one translated name per entry.
        /// </summary>
        public SequenceEqualsDictionary<CultureInfo, string> NameTranslations { get; init; }
    }
}
