/*
 * Older query result: asset and revision pairs plus a summary of totals and hits.
 */
using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class AssetMetadataQueryResponse
{
  public IList<AssetRevisionDto> AssetItems { get; set; }

  public QueryMetaDataDto Metadata { get; set; }
}
