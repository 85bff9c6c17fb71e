/*
 * Pairs a list of asset id-and-revision entries with query metadata. Neither property is
 * initialised, so both start null.
 */
namespace Eltador.AssetManagement
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class AssetMetadataQueryResponse
    {
        public IList<AssetRevisionDto> AssetItems { get; set; }
        public QueryMetaDataDto Metadata { get; set; }
    }
}
