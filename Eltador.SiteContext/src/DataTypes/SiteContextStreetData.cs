/*
 * A street record whose identity comes from its metadata and whose geometry is split into one or
 * more parts.
 */
using NetTopologySuite.Geometries;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Eltador.SiteContext.DataTypes
{
    [Serializable]
    [PublicAPI]
    public class SiteContextStreetData : SiteContextPseudo3dData
    {
        /// <summary>
        /// Reads through to MetaData; "required" on MetaData makes object initializers set it.
        /// </summary>
        public override long Id => MetaData.Id;

        public required IReadOnlyList<StreetPart> Parts { get; init; }

        public required SiteContextStreetMetaData MetaData { get; init; }
    }
}
