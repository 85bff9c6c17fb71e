/*
 * Gets its read and filter calls for languages from the read-only base and adds Ensure calls that
 * send PUT requests under v1/schema/languages/. Each CultureInfo overload wraps its cultures in
 * EnsureLanguageRequest objects and forwards them to the matching request overload, so only the
 * request overloads make HTTP calls. The constructor applies the shared localization client
 * options.
 */
using Eltador.Authentication;
using Eltador.Localization.Dto.Languages;
using Eltador.WebServices;
using System.Globalization;

namespace Eltador.Localization.Client;

public class LanguageApiClient : ReadOnlyApiClient<LanguageResponse, FilterLanguageRequest>, ILanguageApiClient
{
    public LanguageApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/schema/languages/") =>
        UseOptions(LocalizationWebServiceOptions.ApiClientOptions);
    public Task<LanguageResponse> EnsureAsync(CultureInfo isoCode, CancellationToken cancellationToken = default) =>
        EnsureAsync(new EnsureLanguageRequest { IsoCode = isoCode }, cancellationToken);
    public async Task<LanguageResponse> EnsureAsync(EnsureLanguageRequest request, CancellationToken cancellationToken = default)
    {
        // The sub-path is the culture name in lower case, so CultureInfo("en-US") is sent to
        // en-us. A request whose IsoCode is null throws NullReferenceException here, before
        // anything is sent.
        return await Authorized.PutAsync<LanguageResponse>(request, request.IsoCode.Name.ToLower(), cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Select is deferred, so the EnsureLanguageRequest objects are created only when the sequence
    /// is enumerated, and again on each enumeration.
    /// </summary>
    public Task<ICollection<LanguageResponse>> EnsureRangeAsync(IEnumerable<CultureInfo> isoCodes, CancellationToken cancellationToken = default) =>
        EnsureRangeAsync(isoCodes.Select(isoCode => new EnsureLanguageRequest { IsoCode = isoCode }), cancellationToken);
    public async Task<ICollection<LanguageResponse>> EnsureRangeAsync(IEnumerable<EnsureLanguageRequest> requests, CancellationToken cancellationToken = default)
    {
        // The whole sequence goes in one PUT with a null sub-path, and the reply is read as a
        // collection of LanguageResponse.
        return await Authorized.PutAsync<ICollection<LanguageResponse>>(requests, null, cancellationToken).ConfigureAwait(false);
    }
}

public interface ILanguageApiClient : IReadOnlyApiClient<LanguageResponse, FilterLanguageRequest>
{
    Task<LanguageResponse> EnsureAsync(EnsureLanguageRequest request, CancellationToken cancellationToken = default);
    Task<LanguageResponse> EnsureAsync(CultureInfo isoCode, CancellationToken cancellationToken = default);
    Task<ICollection<LanguageResponse>> EnsureRangeAsync(IEnumerable<EnsureLanguageRequest> requests, CancellationToken cancellationToken = default);
    Task<ICollection<LanguageResponse>> EnsureRangeAsync(IEnumerable<CultureInfo> isoCodes, CancellationToken cancellationToken = default);
}
