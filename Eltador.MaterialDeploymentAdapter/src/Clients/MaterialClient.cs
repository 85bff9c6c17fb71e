/*
 * Wraps the material service's routes under the materials base path: filtered queries, metadata by
 * id, by access code or in bulk, package descriptors, and raw file downloads. Each call goes
 * through the base class's GET or POST helpers with the shared serializer options. Metadata and
 * package calls return descriptors that hold download URLs, which callers then pass to the two
 * download methods.
 */
using Eltador.MaterialDeployment.Adapter.DTOs;
using Eltador.Network;
using Eltador.WebServices;
using System.Globalization;
using System.Net;

namespace Eltador.MaterialDeployment.Adapter.Clients;

public class MaterialClient : ErrorHandlingApiClient, IMaterialClient
{
    public MaterialClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
        : base(httpProvider, endpoint, "api/v1/materials/")
    {
        UseOptions(MaterialDeploymentWebServiceOptions.ApiClientOptions);
    }

    public async Task<MaterialQueryMetaData> QueryMetadataAsync(
        QueryRequest request, CancellationToken cancellationToken = default)
    {
        return await PostAsync<MaterialQueryMetaData>(request, "filtered", cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<ICollection<MaterialMetaDataResponse>> GetByAccessCodeAsync(string accessCode,
        CultureInfo language,
        CancellationToken cancellationToken = default)
    {
        // Only the access code is URL-encoded. The language goes in through CultureInfo's
        // ToString, so en-US yields language=en-US.
        return await GetAsync<List<MaterialMetaDataResponse>>(
                $"filtered?{nameof(accessCode)}={WebUtility.UrlEncode(accessCode)}&{nameof(language)}={language}",
                cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<MaterialMetaDataResponse> GetMetaAsync(Guid materialGuid,
        CultureInfo language,
        CancellationToken cancellationToken = default)
    {
        // Builds a path such as {guid}/en-US, using the Guid's default hyphenated format.
        return await GetAsync<MaterialMetaDataResponse>(
                $"{materialGuid}/{language}",
                cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<ICollection<MaterialMetaDataResponse>> GetMetaAsync(GetMetaDataRequest request,
        CancellationToken cancellationToken = default)
    {
        // An empty path posts to the base route itself, fetching metadata for every listed id in
        // one call.
        return await PostAsync<List<MaterialMetaDataResponse>>(request, "", cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<MaterialPackageResponse> GetMaterialPackageAsync(Guid materialGuid,
        CancellationToken cancellationToken = default)
    {
        return await GetAsync<MaterialPackageResponse>($"packages/{materialGuid}", cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<ICollection<MaterialPackageResponse>> GetMaterialPackageAsync(
        ICollection<Guid> materialGuids,
        CancellationToken cancellationToken = default)
    {
        return await PostAsync<List<MaterialPackageResponse>>(materialGuids, "packages", cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<byte[]> DownloadFileAsByteArrayAsync(Uri downloadUri, CancellationToken cancellationToken = default)
    {
        // The response is disposed once the bytes are read, since the whole body is in memory by
        // then.
        using var responseMessage = await GetAsync(downloadUri, cancellationToken)
            .ConfigureAwait(false);

        return await responseMessage.Content.ReadAsByteArrayAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<Stream> DownloadFileAsStreamAsync(Uri downloadUri, CancellationToken cancellationToken = default)
    {
        // Unlike the byte-array download, the response is not disposed here, because the returned
        // stream reads from its content. The caller owns that stream.
        var responseMessage = await GetAsync(downloadUri, cancellationToken).ConfigureAwait(false);
        return await responseMessage.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
    }
}
