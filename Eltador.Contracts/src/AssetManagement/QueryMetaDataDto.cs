namespace Eltador.AssetManagement
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class QueryMetaDataDto
    {
        /// <summary>
        /// The total number of hits, not only those of the current page.
        /// </summary>
        public int TotalHits { get; set; }
        public IList<IdentifierNameCountDto> TagHits { get; set; }
        public IList<IdentifierNameCountDto> CategoryHits { get; set; }
    }
}
