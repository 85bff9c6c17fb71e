/*
 * Shared base for the pending and published translation clients, which pass different base paths.
 * A single translation is addressed by a sub-path built from a reference GUID and a term GUID,
 * optionally followed by texts and a culture. Batch calls send a LocalizedCollection as the body
 * with no sub-path. Create, Ensure and Patch use POST, PUT and PATCH, and filtering posts a
 * FilterTextRequest to the filtered sub-path.
 */
using Eltador.Authentication;
using Eltador.Localization.Dto;
using Eltador.Localization.Dto.Languages;
using Eltador.Localization.Dto.Terms;
using Eltador.Localization.Dto.Texts;
using Eltador.WebServices;
using System.Collections.Generic;
using System.Globalization;

namespace Eltador.Localization.Client;

public abstract class TranslationApiClientBase : ErrorHandlingAuthorizableApiClient, ITranslationApiClient
{
    protected TranslationApiClientBase(IHttpProviders httpProviders, IWebServiceEndpoint endpoint, string relativeUri)
        : base(httpProviders, endpoint, relativeUri) =>
        UseOptions(LocalizationWebServiceOptions.ApiClientOptions);

    /// <summary>
    /// Builds a path such as "{reference}/terms/{term}/texts/en-US". The GUIDs are interpolated in
    /// their default hyphenated form and the culture through ToString, which keeps the case of its
    /// name, unlike the lower-cased name LanguageApiClient sends. A null isoCode leaves the last
    /// segment empty.
    /// </summary>
    public async Task<string> GetAsync(Guid referenceGuid, Guid termGuid, CultureInfo isoCode, CancellationToken cancellationToken = default)
    {
        return await Authorized.GetAsync<string>($"{referenceGuid}/terms/{termGuid}/texts/{isoCode}", cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Without the culture segment, the reply is read as the whole LocalizedString for that term
    /// across its cultures.
    /// </summary>
    public async Task<LocalizedString> GetAsync(Guid referenceGuid, Guid termGuid, CancellationToken cancellationToken = default)
    {
        return await Authorized.GetAsync<LocalizedString>($"{referenceGuid}/terms/{termGuid}", cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// The sub-path is just the reference GUID. The reply is read into a concrete Dictionary keyed
    /// by term GUID and returned through the read-only interface.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, LocalizedString>> GetAsync(Guid referenceGuid, CancellationToken cancellationToken = default)
    {
        return await Authorized.GetAsync<Dictionary<Guid, LocalizedString>>($"{referenceGuid}", cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// This method is not async and returns the inner task directly. The term and language
    /// sub-filters are always created, even for null arguments. Here the search text comes last and
    /// is optional, the reverse of the text clients' overload.
    /// </summary>
    public Task<LocalizedCollection> FilterAsync(OneOrMany<Guid> termGuids = null, OneOrMany<CultureInfo> isoCodes = null, OneOrMany<Guid> referenceGuids = null, SearchTerm text = null, CancellationToken cancellationToken = default)
    {
        FilterTextRequest filter = new()
        {
            ReferenceGuids = referenceGuids,
            Terms = new FilterTermRequest { Guids = termGuids },
            Languages = new FilterLanguageRequest { IsoCodes = isoCodes },
            Texts = text,
        };
        return FilterAsync(filter, cancellationToken);
    }
    public async Task<LocalizedCollection> FilterAsync(FilterTextRequest filter, CancellationToken cancellationToken = default)
    {
        // Posts the filter to the filtered sub-path and reads the reply as one
        // LocalizedCollection.
        return await Authorized.PostAsync<LocalizedCollection>(filter, "filtered", cancellationToken).ConfigureAwait(false);
    }
    public async Task<LocalizedString> CreateAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default)
    {
        // Uses the same sub-path as the two-GUID GetAsync but sends it with POST. The single
        // EnsureAsync and PatchAsync below use that path with PUT and PATCH.
        return await Authorized.PostAsync<LocalizedString>(text, $"{referenceGuid}/terms/{termGuid}", cancellationToken).ConfigureAwait(false);
    }
    public async Task<LocalizedCollection> CreateAsync(LocalizedCollection translations, CancellationToken cancellationToken = default)
    {
        // Batch form, where the collection is the body and the sub-path is null. It matches the
        // batch EnsureAsync and PatchAsync.
        return await Authorized.PostAsync<LocalizedCollection>(translations, null, cancellationToken).ConfigureAwait(false);
    }
    public async Task<LocalizedString> EnsureAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default)
    {
        return await Authorized.PutAsync<LocalizedString>(text, $"{referenceGuid}/terms/{termGuid}", cancellationToken).ConfigureAwait(false);
    }
    public async Task<LocalizedCollection> EnsureAsync(LocalizedCollection translations, CancellationToken cancellationToken = default)
    {
        return await Authorized.PutAsync<LocalizedCollection>(translations, null, cancellationToken).ConfigureAwait(false);
    }
    public async Task<LocalizedCollection> PatchAsync(LocalizedCollection request, CancellationToken cancellationToken = default)
    {
        // The sub-path is passed by name as uri: null, while the other batch calls pass null by
        // position.
        return await Authorized.PatchAsync<LocalizedCollection>(request, uri: null, cancellationToken).ConfigureAwait(false);
    }
    public async Task<LocalizedString> PatchAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default)
    {
        return await Authorized.PatchAsync<LocalizedString>(text, $"{referenceGuid}/terms/{termGuid}", cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>
/// Implemented by TranslationApiClientBase. It groups the reads, filters and writes of translation
/// text, addressed by reference, term and culture.
/// </summary>
public interface ITranslationApiClient
{
    Task<string> GetAsync(Guid referenceGuid, Guid termGuid, CultureInfo isoCode, CancellationToken cancellationToken = default);
    Task<LocalizedString> GetAsync(Guid referenceGuid, Guid termGuid, CancellationToken cancellationToken = default);
    Task<IReadOnlyDictionary<Guid, LocalizedString>> GetAsync(Guid referenceGuid, CancellationToken cancellationToken = default);
    Task<LocalizedCollection> FilterAsync(OneOrMany<Guid> termGuids = null, OneOrMany<CultureInfo> isoCodes = null, OneOrMany<Guid> referenceGuids = null, SearchTerm text = null, CancellationToken cancellationToken = default);
    Task<LocalizedCollection> FilterAsync(FilterTextRequest filter, CancellationToken cancellationToken = default);
    Task<LocalizedString> CreateAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default);
    Task<LocalizedCollection> CreateAsync(LocalizedCollection translations, CancellationToken cancellationToken = default);
    Task<LocalizedString> EnsureAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default);
    Task<LocalizedCollection> EnsureAsync(LocalizedCollection translations, CancellationToken cancellationToken = default);
    Task<LocalizedCollection> PatchAsync(LocalizedCollection request, CancellationToken cancellationToken = default);
    Task<LocalizedString> PatchAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default);
}
