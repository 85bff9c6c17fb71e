/*
 * Contract for uploading tag names one at a time or in bulk; AssetTagUpdaterClient implements it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.AssetDeployment.Clients.Legacy;

public interface IAssetTagUpdaterClient
{
    Task<Guid> UploadTagAsync(string tagName);

    Task<List<Tuple<Guid, string>>> UploadTagsAsync(IEnumerable<string> tagNames);
}
